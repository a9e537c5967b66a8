/*
 * Subtraction node of an expression tree. Evaluate takes the left subtree's value minus the right
 * subtree's for the same pricing data, and FromTokens rebuilds such a node from a token queue in
 * prefix order.
 */
using System;

namespace Evolution
{
    public class ExpressionDifference : BinaryExpression, IExpression, ICloneable
    {
        public ExpressionDifference(int maxDepth, bool allowReferences) :
            base(maxDepth, allowReferences)
        { }

        public ExpressionDifference(IExpression x, IExpression y) :
            base(x, y)
        { }

        public double Evaluate(PricingData pricingData)
        {
            // Operand order matters: left 5 and right 7 give -2, not 2, and the result is not
            // clamped.
            return m_subExpressions[0].Evaluate(pricingData) -
                   m_subExpressions[1].Evaluate(pricingData);
        }

        public override string ToString()
        {
            return ToStringAsOperation();
        }

        public override String ShortName
        {
            get { return "-"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionDifference newExpression =
                new ExpressionDifference(1, true);
            // The left operand is read first, so it consumes the earlier tokens, and both reads
            // replace the constructor's operands.
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
