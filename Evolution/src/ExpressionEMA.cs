/*
 * Keeps an exponential moving average of its first child, with the second child supplying the
 * smoothing weight at each step. The running average is the only state: it persists between calls
 * and Reset sets it to zero. So each Evaluate advances the series by one step, and its result
 * depends on every earlier call.
 */
using System;
using System.Collections;

namespace Evolution
{
  public class ExpressionEMA : BinaryExpression, IExpression, ICloneable
  {
    public void Reset()
    {
      base.Reset();
      m_average = 0.0;
    }


    /// <summary>
    /// Starts at zero, so early outputs are pulled toward zero until enough steps have weighted in
    /// the signal.
    /// </summary>
    private double m_average = 0.0;


    // construct random expression
    public ExpressionEMA(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }


    // construct
    public ExpressionEMA(IExpression signal, IExpression tau) : base(1, true)
    {
      // The base constructor has already generated random children at depth 1; these assignments
      // replace them with the given signal and weight.
      m_subExpressions[0] = signal;
      m_subExpressions[1] = tau;
    }


    public double Evaluate(PricingData pricingData)
    {
      double signal = m_subExpressions[0].Evaluate(pricingData);
      double tau = m_subExpressions[1].Evaluate(pricingData);

      // Clamps the weight to [0, 1]. A weight of 0 leaves the average unchanged, and a weight of 1
      // makes it equal to the current signal.
      if (tau < 0.0)
      { 
        tau = 0.0;
      }
      if (tau > 1.0)
      {
        tau = 1.0;
      }

      // Example: a signal of 10 with weight 0.5 gives 5 on the first call and 7.5 on the second.
      m_average = (signal * tau) + (m_average * (1.0 - tau));
      return(m_average);
    }

    public override string ToString()
    { 
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionEMA expression = new ExpressionEMA(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    /// <summary>
    /// A constant signal makes the node Constant whatever the weight. A Variable or DelayedVariable
    /// signal gives DelayedVariable, and any other signal gives ComplexVariable.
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
      get {return("EMA");}
    }
  }
}
