/*
 * Division node of an expression tree. Evaluate divides the left subtree's value by the right's,
 * replacing a zero divisor so the result is never a division by zero. FromTokens rebuilds the node
 * from a prefix token queue.
 */
using System;

namespace Evolution
{
    public class ExpressionQuotient : BinaryExpression, IExpression, ICloneable
    {
        public ExpressionQuotient(int maxDepth, bool allowReferences) :
            base(maxDepth, allowReferences)
        { }

        public ExpressionQuotient(IExpression x, IExpression y) :
            base(x, y)
        { }

        public double Evaluate(PricingData pricingData)
        {
            double dividend = m_subExpressions[0].Evaluate(pricingData);
            double divisor = m_subExpressions[1].Evaluate(pricingData);
            // Only an exact zero divisor is swapped for 1, so 6/0 evaluates to 6. A tiny nonzero
            // divisor still divides normally and can give a very large result.
            if (divisor == 0.0) divisor = 1.0;
            return dividend / divisor;
        }

        public override string ToString()
        {
            return ToStringAsOperation() ;
        }

        public override String ShortName
        {
            get { return "/"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionQuotient newExpression =
                new ExpressionQuotient(1, true);
            // The dividend is read from the queue before the divisor.
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
