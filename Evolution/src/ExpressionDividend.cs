/*
 * Leaf node "dividend" that returns PricingData.NormalizedDividend unchanged. GenerateTerminal can
 * pick it with or without references, and mutation never changes it.
 */
using System;

namespace Evolution
{
	public class ExpressionDividend : TerminalExpression, IExpression
	{
		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			return pricingData.NormalizedDividend;
		}
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
		}
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			return new ExpressionDividend();
		}
		public ExpressionClass ExpressionClass
		{
			get
			{
				return Evolution.ExpressionClass.Variable;
			}
		}
		#endregion

		override public string ShortName
		{
			get
			{
				return "dividend";
			}
		}
	}
}
