/*
 * Tracks time-weighted exponential averages of a value and of its square, decayed as in
 * ExponentialMovingAverage, and reports a spread from them. The first tick seeds both, and later
 * ticks decay both with the same mu so they stay weighted alike.
 */
using System;
using Utilities;
namespace Utilities
{
	/// <summary>
	/// Exponential Moving Variance. 
	/// </summary>
	public class ExponentialMovingVariance
	{
		private enum InterpolationScheme
		{
			PreviousPoint,
			LinearInterpolation,
			NextPoint
		}

		private double m_previousXprime = 0;
		private double m_previousXXprime = 0;
		private double m_previousTimeMilliseconds = -1;
		private double m_tauSeconds = 60;
		
		public double Tau
		{
			set { m_tauSeconds = Math.Max(.01, value); }
		}
		public double Value
		{
			get 
			{ 
				// var(x) = <x^2>-<x>^2
				return Math.Sqrt(Math.Abs( m_previousXXprime - m_previousXprime*m_previousXprime )); 
			}
		}


		/// <summary>
		/// Add a tick at a time, in milliseconds.
		/// </summary>
		public void AddTick(double currentMilliseconds, double currentValue)  
		{ 
			if (m_previousTimeMilliseconds==-1)
			{
				m_previousXprime = currentValue;
				m_previousXXprime = currentValue*currentValue;
				m_previousTimeMilliseconds=currentMilliseconds;
				return;
			}

			// per second now
			double interval = currentMilliseconds - m_previousTimeMilliseconds;
			interval = interval/1000;
			// An out-of-order tick clamps to a zero interval, so mu is 1 and both averages stay
			// put while the stored time still moves to that tick.
			interval = Math.Max(interval, 0);

			// number of intervals tau
			double alpha = interval / m_tauSeconds;
			if (Double.IsNaN(alpha)) throw(new Exception("alpha is NaN"));


			// gradual exponential decay
			double mu = Math.Exp(-alpha);
			if (Double.IsNaN(mu)) throw(new Exception("alpha is NaN"));
			
			m_previousXprime = mu*m_previousXprime + (1-mu)*currentValue;
			if (Double.IsNaN(m_previousXprime)) throw(new Exception("m_previousXprime is NaN"));

			m_previousXXprime = mu*m_previousXXprime + (1-mu)*currentValue*currentValue;
			if (Double.IsNaN(m_previousXXprime)) throw(new Exception("m_previousXXprime is NaN"));


			m_previousTimeMilliseconds=currentMilliseconds;
		}
	}
}
