/*
 * Exponentiation node of an expression tree. Evaluate raises the left subtree's value to the power
 * of the right subtree's and folds undefined or overflowing results to zero. FromTokens rebuilds
 * the node from a prefix token queue.
 */
using System;

namespace Evolution
{
    public class ExpressionPower : BinaryExpression, IExpression, ICloneable
    {
        public ExpressionPower(int maxDepth, bool allowReferences) :
            base(maxDepth, allowReferences)
        { }

        public ExpressionPower(IExpression x, IExpression y) :
            base(x, y)
        { }

        public double Evaluate(PricingData pricingData)
        {
            double leftValue = m_subExpressions[0].Evaluate(pricingData);
            double rightValue = m_subExpressions[1].Evaluate(pricingData);
            double pow = Math.Pow(leftValue, rightValue);
            // Math.Pow gives NaN for a negative base with a fractional exponent, such as (-8)^0.5.
            // It gives infinity for 0^-1 or 10^400. Each of these becomes 0.0, so this node always
            // returns a finite number.
            if (Double.IsNaN(pow) || Double.IsInfinity(pow)) {
                return 0.0;
            }
            return pow;
        }

        public override string ToString()
        {
            return ToStringAsOperation();
        }

        public override String ShortName
        {
            get { return "^"; }
        }

        public static IExpression FromTokens(System.Collections.Queue tokens)
        {
            ExpressionPower newExpression =
                new ExpressionPower(1, true);
            // The base is read from the queue before the exponent.
            newExpression.m_subExpressions[0] =
                ExpressionGenerator.FromTokens(tokens);
            newExpression.m_subExpressions[1] =
                ExpressionGenerator.FromTokens(tokens);
            return newExpression;
        }
    }
}
