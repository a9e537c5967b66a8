/*
 * Implements window operators that remember recent values of their first child in a first-in,
 * first-out queue. The second child sets the queue's length anew on each call. ExpressionDelay
 * fills the queue and returns its oldest entry; the volatility, highest and lowest subclasses run
 * the same FillQueue step and then reduce the whole window to one number. The queue persists
 * between calls, so each Evaluate is one time step, and Reset must be called to start a fresh
 * series.
 */
using System;
using System.Collections;

namespace Evolution
{
	public class ExpressionDelay : BinaryExpression, IExpression, ICloneable
	{
    /// <summary>
    /// Caps the window multiplier, so a queue is trimmed to at most 100 × 10000 = 1,000,000 entries
    /// before the next value is added.
    /// </summary>
    protected static readonly int m_maxDelay = 10000;


    public void Reset()
    {
      base.Reset();
      // Replaces the queue so that values remembered from an earlier series are not reported after
      // a reset.
      m_queue = new Queue();
    }


    protected Queue m_queue = new Queue();


    // construct random expression
    public ExpressionDelay(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }

    // construct
    public ExpressionDelay(IExpression x, IExpression y) : base(x, y)
    { }


    protected void FillQueue(PricingData pricingData)
    {
      // The second child sets the window: its value is clamped to [1, 10000], truncated to an
      // integer and multiplied by 100. Example: 2.7 clamps to 2.7, truncates to 2 and gives 200;
      // any value at or below 1 gives 100. Trimming happens before the new value is added, so the
      // queue holds at most size + 1 entries, and shrinking the window drops the oldest entries
      // first.
      int size = 100 * (int)Math.Max(1.0,
        Math.Min(m_subExpressions[1].Evaluate(pricingData), m_maxDelay));
      while(m_queue.Count > size)
      { 
        m_queue.Dequeue();
      }
      // The window child is evaluated before this one, and both run on every call, so any stateful
      // descendants advance one step per call.
      m_queue.Enqueue(m_subExpressions[0].Evaluate(pricingData));
    }
    
    public virtual double Evaluate(PricingData pricingData)
    {
      FillQueue(pricingData);
      // Reads the oldest value, size steps back once the queue is full. On the first call it
      // returns the value it just added.
      return((double)(m_queue.Peek()));
    }

    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      // Uses the random constructor only to get an instance. The children it generates are
      // replaced at once by the two sub-expressions read from the tokens, left first.
      ExpressionDelay expression = new ExpressionDelay(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    /// <summary>
    /// Because this class lists IExpression itself, interface calls reach this member. A Constant
    /// first child makes the node Constant whatever the window. A Variable or DelayedVariable first
    /// child gives DelayedVariable for every window class, and anything else gives ComplexVariable.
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
      get {return("delay");}
    }
	}


  /// <summary>
  /// Measures how rough the window is: the mean absolute change between consecutive queued values,
  /// divided by the mean of the values.
  /// </summary>
  public class ExpressionVolatility : ExpressionDelay, IExpression, ICloneable
  {
    // construct random expression
    public ExpressionVolatility(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }

    /// <summary>
    /// Because this class lists IExpression again, interface calls land on this Evaluate rather
    /// than on the inherited one.
    /// </summary>
    public double Evaluate(PricingData pricingData)
    {
      FillQueue(pricingData);

      Utilities.MinMaxAvg priceStats = new Utilities.MinMaxAvg();
      Utilities.MinMaxAvg changeStats = new Utilities.MinMaxAvg();

      IEnumerator enu = m_queue.GetEnumerator();
      // The first flag skips the change for the oldest entry, which has no predecessor. Example: a
      // queue of 10, 12, 9 gives changes 2 and 3, averaging 2.5; the mean value is 31/3 ≈ 10.33,
      // so the result is ≈ 0.242.
      bool first = true;
      double prev = 0.0;
      while (enu.MoveNext())
      {
        double cur = (double)enu.Current;
        if (first)
        { 
          first = false;
        }
        else
        {
          double delta = Math.Abs(cur - prev);
          changeStats.Add(delta);
        }
        priceStats.Add(cur);
        prev = cur;
      }
      
      // With only one queued value, as on the first call after construction or Reset, there is no
      // change to average and the result is 0. A mean value of zero also returns 0 instead of
      // dividing by zero.
      if ((priceStats.Count > 0) && (changeStats.Count > 0))
      {
        if (priceStats.Average == 0.0)
        {
          return(0.0);
        }
        return(changeStats.Average / priceStats.Average);
      }
      else
      {
        return(0.0);
      }
    }
    
    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionVolatility expression = new ExpressionVolatility(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    /// <summary>
    /// Same rules as the delay: a constant source stays Constant, a varying source becomes
    /// DelayedVariable, and any other source gives ComplexVariable.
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
      get {return("volatility");}
    }
  }


  /// <summary>
  /// Returns the largest value in the current window, including the value just added, and
  /// classifies like ExpressionDelay.
  /// </summary>
  public class ExpressionHighest : ExpressionDelay, IExpression, ICloneable
  {
    // construct random expression
    public ExpressionHighest(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }

    public double Evaluate(PricingData pricingData)
    {
      FillQueue(pricingData);

      // Scans the whole queue on every call, so the cost grows with the window size.
      IEnumerator enu = m_queue.GetEnumerator();
      double highest = float.MinValue;
      while (enu.MoveNext())
      {
        double cur = (double)enu.Current;
        if (cur > highest)
        { 
          highest = cur;
        }
      }
      return(highest);
    }
    
    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionHighest expression = new ExpressionHighest(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    public override string ShortName
    {
      get {return("highest");}
    }
  }


  /// <summary>
  /// Returns the smallest value in the current window, including the value just added. Example: a
  /// window of 10, 12, 9 yields 9.
  /// </summary>
  public class ExpressionLowest : ExpressionDelay, IExpression, ICloneable
  {
    // construct random expression
    public ExpressionLowest(int maxDepth, bool allowReferences) 
      : base(maxDepth, allowReferences)
    { }

    public double Evaluate(PricingData pricingData)
    {
      FillQueue(pricingData);
      
      IEnumerator enu = m_queue.GetEnumerator();
      double lowest = float.MaxValue;
      while (enu.MoveNext())
      {
        double cur = (double)enu.Current;
        if (cur < lowest)
        { 
          lowest = cur;
        }
      }
      return(lowest);
    }
    
    public override string ToString()
    {
      return(ToStringAsFunction());
    }

    public static IExpression FromTokens(Queue tokens)
    {
      ExpressionLowest expression = new ExpressionLowest(1, true);
      expression.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
      expression.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
      return(expression);
    }

    public override string ShortName
    {
      get {return("lowest");}
    }
  }
}
