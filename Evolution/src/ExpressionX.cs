/*
 * Leaf node "x" that returns the close price, which is also the series inside the EMA terminal
 * that GenerateTerminal builds. Mutation only spends a count of the timer here.
 */
using System;

namespace Evolution
{
	public class ExpressionX : TerminalExpression, IExpression
	{
		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			return pricingData.Close;
		}
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
		}
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			return new ExpressionX();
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
				return "x";
			}
		}
	}
}
