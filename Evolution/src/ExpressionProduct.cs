/*
 * Multiplication node of an expression tree. Evaluate multiplies the values of its two subtrees
 * for the same pricing data, and FromTokens rebuilds the node from a prefix token queue.
 */
using System;

namespace Evolution
{
    public class ExpressionProduct : BinaryExpression, IExpression, ICloneable
    {
        public ExpressionProduct(int maxDepth, bool allowReferences) :
            base(maxDepth, allowReferences)
        { }

        public ExpressionProduct(IExpression x, IExpression y) :
            base(x, y)
        { }

        public double Evaluate(PricingData pricingData)
        {
            // A plain product with no guard: a zero on either side gives 0, and infinite or NaN
            // operands pass straight through.
            return m_subExpressions[0].Evaluate(pricingData) *
                   m_subExpressions[1].Evaluate(pricingData);
        }

        public override string ToString()
        {
            return ToStringAsOperation();
        }

        public override String ShortName
        {
            get { return "*"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionProduct newExpression =
                new ExpressionProduct(1, true);
            // The left factor is read first, then the right, and both replace the operands set by
            // the constructor.
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
