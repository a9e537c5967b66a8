/*
 * Addition node of an expression tree. Evaluate adds the values of its two subtrees for the same
 * pricing data, and FromTokens rebuilds the node from a prefix token queue.
 */
using System;

namespace Evolution
{
    public class ExpressionSum : BinaryExpression, IExpression, ICloneable
    {
        public ExpressionSum(int maxDepth, bool allowReferences) :
            base(maxDepth, allowReferences)
        { }

        public ExpressionSum(IExpression x, IExpression y) :
            base(x, y)
        { }

        public double Evaluate(PricingData pricingData)
        {
            // A plain sum with no clamping: 3 plus -3 gives 0, and infinite or NaN operands
            // propagate unchanged.
            return m_subExpressions[0].Evaluate(pricingData) +
                   m_subExpressions[1].Evaluate(pricingData);
        }

        public override String ToString()
        {
            return ToStringAsOperation();
        }

        public override String ShortName
        {
            get { return "+"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionSum newExpression = new ExpressionSum(1, true);
            // The left operand is read before the right, and both replace the operands set by the
            // constructor.
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
