/*
 * Leaf node "return" giving the gain of the current close over the purchase price; Close 105 and
 * PurchasePrice 100 give 5. It is classed as a delayed variable, like "dx".
 */
using System;

namespace Evolution
{
	public class ExpressionReturn : TerminalExpression, IExpression
	{
		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			return pricingData.Close - pricingData.PurchasePrice;
		}
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
		}
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			return new ExpressionReturn();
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
				return "return";
			}
		}
	}
}
