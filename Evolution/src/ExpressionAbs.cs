/*
 * Evaluates to the absolute value of one child expression, mapping NaN to zero, and reads itself
 * back from prefix tokens.
 */
using System;
using System.Collections;

namespace Evolution
{
	public class ExpressionAbs : UnaryExpression, IExpression
	{
		public ExpressionAbs(int maxDepth, bool allowReferences) : base(maxDepth, allowReferences)
		{
		}

		public double Evaluate(PricingData pricingData)
		{
			double v = m_subExpression.Evaluate(pricingData);

			// NaN becomes 0 here because Math.Abs would otherwise pass NaN through.
			if(Double.IsNaN(v))
				v = 0.0;

			return Math.Abs(v);
		}

		public static IExpression FromTokens(Queue tokens)
		{
			ExpressionAbs abs = new ExpressionAbs(1, true);
			// This replaces the child that the constructor generated.
			abs.m_subExpression = ExpressionGenerator.FromTokens(tokens);
			return abs;
		}
		
		public override string ShortName
		{
			get
			{
				return "abs";
			}
		}
	}
}
