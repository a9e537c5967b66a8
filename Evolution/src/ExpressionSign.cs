/*
 * Evaluates to -1, 0 or 1 according to the sign of one child expression, and reads itself back
 * from prefix tokens.
 */
using System;
using System.Collections;

namespace Evolution
{
	public class ExpressionSign : UnaryExpression, IExpression
	{
		public ExpressionSign(int maxDepth, bool allowReferences) : base(maxDepth, allowReferences)
		{
		}
		
		public double Evaluate(PricingData pricingData)
		{
			double v = m_subExpression.Evaluate(pricingData);

			// Math.Sign throws on NaN, so NaN is answered with 0 before that call.
			if(Double.IsNaN(v))
				return 0.0;
			
			return Math.Sign(v);
		}

		public static IExpression FromTokens(Queue tokens)
		{
			ExpressionSign sign = new ExpressionSign(1, true);
			sign.m_subExpression = ExpressionGenerator.FromTokens(tokens);
			return sign;
		}
		
		public override string ShortName
		{
			get
			{
				return "sign";
			}
		}
	}
}
