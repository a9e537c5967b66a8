/*
 * Evaluates to the natural logarithm of one child expression, returning zero for non-positive
 * input, and reads itself back from prefix tokens.
 */
using System;
using System.Collections;

namespace Evolution
{
	public class ExpressionLog : UnaryExpression, IExpression
	{
		public ExpressionLog(int maxDepth, bool allowReferences) : base(maxDepth, allowReferences)
		{
		}

		public double Evaluate(PricingData pricingData)
		{
			double v = m_subExpression.Evaluate(pricingData);

			// Zero and negatives give 0 instead of -Infinity or NaN, so an input of 0 and an input
			// of 1 both return 0.
			if(v <= 0.0)
				return 0.0;

			return Math.Log(v);
		}

		public static IExpression FromTokens(Queue tokens)
		{
			ExpressionLog log = new ExpressionLog(1, true);
			log.m_subExpression = ExpressionGenerator.FromTokens(tokens);
			return log;
		}

		public override string ShortName
		{
			get
			{
				return "log";
			}
		}
	}
}
