/*
 * Keeps a time-weighted exponential moving average, where each AddTick blends the new value in
 * with a weight set by the time since the previous tick, so uneven spacing is handled. The first
 * tick only seeds the average and the time.
 */
using System;
using Utilities;
namespace Utilities
{
	/// <summary>
	/// Exponential Moving Average. 
	/// </summary>
	public class ExponentialMovingAverage
	{
		private enum InterpolationScheme
		{
			PreviousPoint,
			LinearInterpolation,
			NextPoint
		}


		private double m_previousAverage = 0;
		private double m_previousTimeMilliseconds = -1;
		private double m_tauSeconds = 60;
		
		public double Tau
		{
			set { m_tauSeconds = Math.Max(.01, value); }
		}
		public double Value
		{
			get { return m_previousAverage; }
		}


		/// <summary>
		/// Add a tick at a time, in milliseconds.
		/// </summary>
		public void AddTick(double currentMilliseconds, double currentValue)  
		{ 
			if (m_previousTimeMilliseconds==-1)
			{
				m_previousAverage = currentValue;
				m_previousTimeMilliseconds=currentMilliseconds;
				return;
			}

			// per second now
			double interval = currentMilliseconds - m_previousTimeMilliseconds;
			interval = interval/1000;
			interval = Math.Max(interval, 0);

			// number of intervals tau
			double alpha = interval / m_tauSeconds;
			if (Double.IsNaN(alpha)) throw(new Exception("alpha is NaN"));
			

			// gradual exponential decay
			double mu = Math.Exp(-alpha);
			if (Double.IsNaN(mu)) throw(new Exception("mu is NaN"));
			
			m_previousAverage = mu*m_previousAverage + (1-mu)*currentValue;
			if (Double.IsNaN(m_previousAverage)) throw(new Exception("m_previousAverage is NaN"));

			m_previousTimeMilliseconds=currentMilliseconds;
		}
	}
}
