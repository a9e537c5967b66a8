/*
 * Provides the shared logic for expression-tree nodes that have exactly two children, stored in a
 * two-slot array. It covers random or explicit construction, depth and node counting,
 * classification, mutation in place, simplification, cloning and text output. Each property and
 * operation recurses into slot 0, then slot 1, and combines the two results, so a derived operator
 * mostly adds only an Evaluate, a ShortName and its token reader. Generating, mutating and
 * simplifying a single slot is handed to ExpressionGenerator, which may replace the child
 * reference outright.
 */
using System;

namespace Evolution
{
  public class BinaryExpression
  {
    /// <summary>
    /// Returns the field itself, so callers see and can replace the live children.
    /// </summary>
    public IExpression[] SubExpressions
    {
      get {return(m_subExpressions);}
    }

    public int Depth
    {
      get {return(1 + Math.Max(m_subExpressions[0].Depth, m_subExpressions[1].Depth));}
    }

    public int NodeCount
    {
      get {return(1 + m_subExpressions[0].NodeCount + m_subExpressions[1].NodeCount);}
    }

    /// <summary>
    /// Combines the two child classes as follows. A Constant first child passes the second child's
    /// class through unchanged. Variable with Constant or Variable stays Variable, and
    /// DelayedVariable with Constant stays DelayedVariable. Every other pairing yields
    /// ComplexVariable, including any first child outside those three classes.
    /// </summary>
    public ExpressionClass ExpressionClass
    {
      get
      {
        ExpressionClass class0 = m_subExpressions[0].ExpressionClass;
        ExpressionClass class1 = m_subExpressions[1].ExpressionClass;

        // Constant and X is X.
        if (class0 == ExpressionClass.Constant)
        {
          return(class1);
        }

        // Variable and X works as follows.
        if (class0 == ExpressionClass.Variable)
        {
          if (class1 == ExpressionClass.Constant)
          { 
            return(ExpressionClass.Variable); 
          }
          else if (class1 == ExpressionClass.Variable)
          { 
            return ExpressionClass.Variable;
          }
          else if (class1 == ExpressionClass.DelayedVariable)
          { 
            return(ExpressionClass.ComplexVariable); 
          }
          else
          { 
            return(ExpressionClass.ComplexVariable); 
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
            return ExpressionClass.ComplexVariable; 
          }
          else if (class1 == ExpressionClass.DelayedVariable)
          { 
            return(ExpressionClass.ComplexVariable); 
          }
          else
          { 
            return(ExpressionClass.ComplexVariable); 
          }
        }

        // ComplexVariable and X is ComplexVariable.
        {
          return(ExpressionClass.ComplexVariable);
        }
      }
    }

    public bool ContainsReferences
    {
      get {return(m_subExpressions[0].ContainsReferences || 
        m_subExpressions[1].ContainsReferences);}
    }

    public void Reset()
    {
      m_subExpressions[0].Reset();
      m_subExpressions[1].Reset();
    }


    // attributes
    protected IExpression[] m_subExpressions = new IExpression[2];


    // construct
    public BinaryExpression(int maxDepth, bool allowReferences)
    {
      // At depth 0 both children are terminals. A positive depth asks the generator for subtrees
      // one level shallower, so maxDepth caps how far generation recurses below this node.
      if (maxDepth < 0)
      { 
        throw(new Exception("bad depth"));
      }
      
      if (maxDepth == 0)
      { 
        m_subExpressions[0] = ExpressionGenerator.GenerateTerminal(allowReferences);
        m_subExpressions[1] = ExpressionGenerator.GenerateTerminal(allowReferences);
      }
      else
      { 
        m_subExpressions[0] = ExpressionGenerator.GenerateExpression(
          maxDepth - 1, allowReferences);
        m_subExpressions[1] = ExpressionGenerator.GenerateExpression(
          maxDepth - 1, allowReferences);
      }
    }


    // construct
    public BinaryExpression(IExpression x, IExpression y)
    {
      m_subExpressions[0] = x;
      m_subExpressions[1] = y;
    }


    // interface
    public void MutateExpression(ref int timer, bool allowReferences)
    {
      // The timer counts down by one for each node visited in pre-order. If it reaches zero at
      // this node, both children are mutated; otherwise the remaining count carries into the left
      // subtree and, if not yet spent, into the right. Example: a timer of 1 on entry becomes 0
      // here, so both children are mutated. Going below zero throws, so callers must pass a
      // positive count.
      if (--timer < 0)
      { 
        throw(new Exception("timer cant go below zero"));
      }

      if (timer == 0)
      {
        ExpressionGenerator.MutateExpression(ref m_subExpressions[0], allowReferences);
        ExpressionGenerator.MutateExpression(ref m_subExpressions[1], allowReferences);
      }
      else
      {
        m_subExpressions[0].MutateExpression(ref timer, allowReferences);
        if (timer == 0)
        { 
          // Stops once the left subtree has used the last tick, so the right subtree is neither
          // visited nor decremented.
          return;
        }
        m_subExpressions[1].MutateExpression(ref timer, allowReferences);
      }
    }

    // simplify given expression i.e
    // if you have 1 + 0, then replace it with 1
    // if a subexpression is constant, then evaluate it and replace it.
    public bool Simplify()
    {
      bool simplified = false;
      for (int i = 0; i < 2; ++i)
      {
        ExpressionClass cl = m_subExpressions[i].ExpressionClass;
        // Evaluates the child against a fresh, empty PricingData, which relies on a Constant-class
        // subtree reading no data. Children that are already ExpressionConstant are skipped, so
        // they are not rebuilt on every pass.
        if (cl == ExpressionClass.Constant && !(m_subExpressions[i] is ExpressionConstant))
        {
          // evaluate the data here, given an empty list of data
          PricingData pricingData = new PricingData();
          m_subExpressions[i] = new ExpressionConstant(
            m_subExpressions[i].Evaluate(pricingData));
          simplified = true;
        }
        else
        {
          // The generator may swap this slot for a simpler node, and the recursion that follows
          // then simplifies whatever now sits in the slot. The method returns true if any step
          // changed anything.
          simplified |= ExpressionGenerator.SimplifyExpression(ref(m_subExpressions[i]));
          simplified |= m_subExpressions[i].Simplify();
        }
      }

      return(simplified);
    }

    public object Clone()
    {
      // Reflection requires every derived type to have a public (int, bool) constructor. That
      // constructor builds a throwaway random tree, whose children are then overwritten by deep
      // clones of this node's children.
      BinaryExpression expression = (BinaryExpression)Activator.CreateInstance(
        GetType(), (new object[] {Depth - 1, ContainsReferences}));
      expression.m_subExpressions[0] = (IExpression)m_subExpressions[0].Clone();
      expression.m_subExpressions[1] = (IExpression)m_subExpressions[1].Clone();
      return(expression);
    }

    public virtual string ShortName
    {
      // Derived operators must override this, because it supplies the name used by ToTokens and by
      // both string helpers.
      get {throw(new ApplicationException("must be declared in derived class"));}
    }

    public virtual string ToTokens()
    {
      // Writes prefix notation: the operator name, then the left and right token strings,
      // separated by spaces. The FromTokens readers consume the children in this same order.
      return(ShortName + " " + m_subExpressions[0].ToTokens() + " " + m_subExpressions[1].ToTokens());
    }
    
    public virtual string ToString()
    {
      throw(new ApplicationException("must be declared in derived class"));
    }
    
    protected string ToStringAsFunction()
    {
      // Produces the form name( left, right ), used by operators written like function calls.
      return(ShortName + "( " + m_subExpressions[0].ToString() + ", " + m_subExpressions[1].ToString() + " )");
    }
    
    protected string ToStringAsOperation()
    {
      // Produces the infix form ( left name right ), for operators written between their operands.
      return("( " + m_subExpressions[0].ToString() + " " + ShortName + " " + m_subExpressions[1].ToString() + " )");
    }
  }
}
