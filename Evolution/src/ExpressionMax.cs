/*
 * Returns the larger of its two children's values and prints as max( left, right ). It keeps
 * BinaryExpression's classification, so a variable combined with a delayed child yields
 * ComplexVariable.
 */
using System;
using System.Collections;

namespace Evolution
{
  public class ExpressionMax : BinaryExpression, IExpression, ICloneable
  {
    // construct random expression
    public ExpressionMax(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }

    public double Evaluate(PricingData pricingData)
    {
      // Both children are evaluated on every call, left first, so stateful children such as
      // averages or delays advance even when their value is not the one returned.
      return(Math.Max(m_subExpressions[0].Evaluate(pricingData),
        m_subExpressions[1].Evaluate(pricingData)));
    }

    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionMax expression = new ExpressionMax(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    public override string ShortName
    {
      get {return("max");}
    }
  }
}
