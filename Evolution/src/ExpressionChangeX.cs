/*
 * Leaf node "dx" that returns the change in Close since this node's own previous evaluation. It
 * therefore carries state between calls and must be reset before each new price series.
 */
using System;

namespace Evolution
{
	public class ExpressionChangeX : TerminalExpression, IExpression
	{
		private double m_previousValue = 0;

		public void Reset()
		{
			m_previousValue = 0;
		}

		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			// Example: closes of 10 then 12 give 10, measured from the baseline 0, and then 2.
			double change = pricingData.Close - m_previousValue;
			m_previousValue = pricingData.Close;
			return change;
		}
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
		}
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			return new ExpressionChangeX();
		}
		public ExpressionClass ExpressionClass
		{
			get
			{
				return Evolution.ExpressionClass.DelayedVariable;
			}
		}

		#endregion

		override public string ShortName
		{
			get
			{
				return "dx";
			}
		}
	}
}
