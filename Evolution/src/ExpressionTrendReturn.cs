/*
 * Trend-return node built on ExpressionDelay. Evaluate fills the inherited queue from the pricing
 * data, then returns the relative change from the front value of the queue to the back one.
 * FromTokens reads its two operands from a prefix token queue.
 */
using System;


namespace Evolution
{

	public class ExpressionTrendReturn :
	    ExpressionDelay, IExpression, ICloneable
	{
		public ExpressionTrendReturn(int maxDepth, bool allowReferences) :
				base(maxDepth, allowReferences)
		{ }
	
		public ExpressionTrendReturn(IExpression x, IExpression delay) :
				base(x, delay)
		{ }

		public double Evaluate(PricingData pricingData)
		{
		    // FillQueue must run before m_queue is read so the queue reflects this pricing data.
		    FillQueue(pricingData);
		    System.Collections.IEnumerator e = m_queue.GetEnumerator();
		    // If the queue is empty, first becomes 0, and the final check then returns 0.
		    double first = ( m_queue.Count > 0 ?
		        (double)(m_queue.Peek()) : 0.0 );
		    double last = first;
		    while (e.MoveNext()) last = (double)(e.Current);
		    // A zero starting value returns 0 instead of dividing by zero. For a first value of 50
		    // and a last value of 55, the result is (55-50)/50 = 0.1.
		    return ( first == 0.0 ? 0.0 : (last - first) / first );
		}

        public override String ShortName
        {
            get { return "trendReturn"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionTrendReturn newExpression =
                new ExpressionTrendReturn(1, true);
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
