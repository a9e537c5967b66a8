/*
 * Trend-deviation node built on ExpressionDelay. After filling the inherited queue, Evaluate draws
 * a straight line from the first queued value to the last and returns a root-mean-square of each
 * value's relative distance from that line. FromTokens reads the two operands from a prefix token
 * queue.
 */
using System;

namespace Evolution
{

	public class ExpressionTrendVariance :
	    ExpressionDelay, IExpression, ICloneable
	{
		public ExpressionTrendVariance(int maxDepth, bool allowReferences) :
				base(maxDepth, allowReferences)
		{ }
	
		public ExpressionTrendVariance(IExpression x, IExpression delay) :
				base(x, delay)
		{ }

		public double Evaluate(PricingData pricingData)
		{
		    FillQueue(pricingData);
		    // At least three values are needed because the divisor below is Count - 2, so shorter
		    // queues return positive infinity.
		    if (m_queue.Count < 3) return Double.PositiveInfinity;
		    System.Collections.IEnumerator e = m_queue.GetEnumerator();
		    double first = (double)(m_queue.Peek());
		    double last = first;
		    while (e.MoveNext()) last = (double)(e.Current);
		    e = m_queue.GetEnumerator();
		    int i = 0;
		    double runningTotal = 0.0;
		    while (e.MoveNext()) {
		        // pos runs from 0 at the first value to 1 at the last, so both endpoints sit
		        // exactly on the line and add nothing to the total.
		        double pos = (double)(i) / (double)(m_queue.Count - 1);
		        double trendLevel = first * (1.0 - pos) + last * pos;
		        double actual = (double)(e.Current);
		        // A zero trend level falls back to a denominator of 1, so that point's deviation
		        // is measured in absolute terms.
		        double denominator = (trendLevel == 0 ? 1.0 : trendLevel);
		        double ratio = (actual - trendLevel) / denominator;
		        runningTotal += Math.Pow(ratio, 2.0);
		        ++i;
		    }
		    // For values 10, 12, 10, the line is flat at 10 and the ratios are 0, 0.2 and 0. The
		    // total is 0.04, and sqrt(0.04 / 1) gives 0.2.
		    return Math.Sqrt(runningTotal / (m_queue.Count - 2));
		}

        public override String ShortName
        {
            get { return "trendVariance"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionTrendVariance newExpression =
                new ExpressionTrendVariance(1, true);
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
