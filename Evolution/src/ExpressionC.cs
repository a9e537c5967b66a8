/*
 * Leaf node "c" that returns PricingData.C, which Strategy.Evaluate fills from its third helper
 * expression just before it evaluates the primary one. GenerateTerminal only yields this node when
 * references are allowed.
 */
using System;

namespace Evolution
{
	public class ExpressionC : TerminalExpression, IExpression
	{
		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			return pricingData.C;
		}
		/// <summary>
		/// Only spends one count of the timer; this leaf has nothing to change.
		/// </summary>
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
		}
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			return new ExpressionC();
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
				return "c";
			}
		}
		override public bool ContainsReferences
		{
			get
			{
				return true;
			}
		}
	}
}
