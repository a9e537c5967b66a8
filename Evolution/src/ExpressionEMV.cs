/*
 * Tracks an exponentially weighted standard deviation of its first child, with the second child
 * giving the weight at each step. It keeps two running averages, one of the signal and one of its
 * square. Both persist between calls and Reset sets them to zero, so every Evaluate is one step of
 * a series.
 */
using System;
using System.Collections;

namespace Evolution
{
  public class ExpressionEMV : BinaryExpression, IExpression, ICloneable
  {
    public void Reset()
    {
      base.Reset();
      m_average = 0.0;
      m_averageSquared = 0.0;
    }


    /// <summary>
    /// Both accumulators start at zero and are updated with the same weight on each call, so the
    /// variance formula below stays consistent.
    /// </summary>
    private double m_average = 0.0;
    private double m_averageSquared = 0.0;


    // construct random expression
    public ExpressionEMV(int maxDepth, bool allowReferences)
      : base(maxDepth, allowReferences)
    {
    }


    public double Evaluate(PricingData pricingData)
    {
      double signal = m_subExpressions[0].Evaluate(pricingData);
      double tau = m_subExpressions[1].Evaluate(pricingData);
      
      // Clamps the weight to [0, 1]: a weight of 0 leaves both averages unchanged, and a weight of
      // 1 makes them the current signal and its square.
      if (tau < 0.0)
      { 
        tau = 0.0;
      }
      if (tau > 1.0)
      {
        tau = 1.0;
      }
      
      m_average = (signal * tau) + (m_average * (1.0 - tau));
      m_averageSquared = (signal * signal * tau) + (m_averageSquared * (1.0 - tau));
      // The variance is the weighted mean of the squares minus the square of the weighted mean.
      // Math.Abs keeps the square-root argument non-negative. Example: with signal 10 and weight
      // 0.5, the first step gives 50 − 25 = 25, so the result is 5; the second gives 75 − 56.25 =
      // 18.75, so the result is ≈ 4.33.
      return(Math.Sqrt(Math.Abs(m_averageSquared - (m_average * m_average))));
    }

    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionEMV expression = new ExpressionEMV(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    /// <summary>
    /// Uses the same classification as EMA: a constant signal stays Constant, a varying signal
    /// becomes DelayedVariable, and any other signal gives ComplexVariable.
    /// </summary>
    new public ExpressionClass ExpressionClass
    {
      get
      {
        ExpressionClass class0 = m_subExpressions[0].ExpressionClass;
        ExpressionClass class1 = m_subExpressions[1].ExpressionClass;
        
        // Constant and X is Constant.
        if (class0 == ExpressionClass.Constant)
        {
          return(ExpressionClass.Constant);
        }
        
        // Variable and X works as follows.
        if (class0 == ExpressionClass.Variable)
        {
          if (class1 == ExpressionClass.Constant)
          {
            return(ExpressionClass.DelayedVariable);
          }
          else if (class1 == ExpressionClass.Variable)
          { 
            return ExpressionClass.DelayedVariable;
          }
          else if (class1 == ExpressionClass.DelayedVariable)
          { 
            return(ExpressionClass.DelayedVariable);
          }
          else
          { 
            return(ExpressionClass.DelayedVariable);
          }
        }
        
        // DelayedVariable and X works as follows.
        if (class0 == ExpressionClass.DelayedVariable)
        {
          if (class1 == ExpressionClass.Constant)
          { 
            return(ExpressionClass.DelayedVariable);
          }
          else if (class1 == ExpressionClass.Variable)
          { 
            return ExpressionClass.DelayedVariable;
          }
          else if (class1 == ExpressionClass.DelayedVariable)
          { 
            return(ExpressionClass.DelayedVariable);
          }
          else
          { 
            return(ExpressionClass.DelayedVariable);
          }
        }
        
        // ComplexVariable and X is ComplexVariable.
        {
          return(ExpressionClass.ComplexVariable);
        }
      }
    }

    public override string ShortName
    {
      get {return("EMV");}
    }
  }
}
