/*
 * Supplies the shared logic for one-child expression nodes: random construction, counts, mutation,
 * simplification, cloning, and token and text output. Derived classes add Evaluate and ShortName.
 */
using System;

namespace Evolution
{
	public class UnaryExpression 
	{
		public IExpression SubExpression
		{
			get
			{
				return m_subExpression;
			}
		}

		protected IExpression m_subExpression = null;

		public UnaryExpression(int maxDepth, bool allowReferences)
		{
			if(maxDepth < 0)
				throw new Exception("bad depth");
			
			// At depth 0 the child is a terminal; otherwise it is generated with one less depth.
			if(maxDepth == 0)
				m_subExpression = ExpressionGenerator.GenerateTerminal(allowReferences);
			else								
				m_subExpression = ExpressionGenerator.GenerateExpression(maxDepth-1, allowReferences);
		}

		public void Reset()
		{
			m_subExpression.Reset();
		}
				
		public int Depth
		{
			get
			{
				return 1 + m_subExpression.Depth;
			}
		}
		
		public int NodeCount 
		{
			get
			{
				return 1 + m_subExpression.NodeCount;
			}
		}

		public bool ContainsReferences
		{
			get
			{
				return m_subExpression.ContainsReferences;
			}
		}
						
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if(--timer < 0)
				throw new Exception("timer cant go below zero");

			// If this node's tick brings timer to 0, the only child is replaced through
			// ExpressionGenerator; otherwise the countdown continues into the child.
			if(timer == 0)
			{
				ExpressionGenerator.MutateExpression(ref m_subExpression, allowReferences);
			}
			else 
			{
				m_subExpression.MutateExpression(ref timer, allowReferences);
			}
		}

		public bool Simplify()
		{	
			if(m_subExpression.ExpressionClass == ExpressionClass.Constant && (m_subExpression is ExpressionConstant) == false)
			{
				m_subExpression = new ExpressionConstant(m_subExpression.Evaluate(new PricingData()));		
				return true;
			}

			// The single | evaluates both sides, so the child's own Simplify runs even when its
			// slot was just changed.
			return ExpressionGenerator.SimplifyExpression(ref m_subExpression) | m_subExpression.Simplify();
		}

		public ExpressionClass ExpressionClass
		{
			get
			{
				return m_subExpression.ExpressionClass;
			}
		}
	
		public object Clone()
		{
			// Recreates the runtime type, which needs a public (int, bool) constructor, passing
			// the child's depth and reference flag. The child generated by that constructor is
			// then replaced by a clone.
			UnaryExpression expression = (UnaryExpression)Activator.CreateInstance(this.GetType(), new object[] { Depth-1, ContainsReferences });
			expression.m_subExpression = (IExpression)m_subExpression.Clone();
			return expression;
		}
	
		public string ToTokens()
		{
			return String.Format("{0} {1}", ShortName, m_subExpression.ToTokens());
		}
	
		/// <summary>
		/// This is declared new rather than override, so it is reached through IExpression or a
		/// UnaryExpression reference but not through an object reference.
		/// </summary>
		public new string ToString()
		{
			return String.Format("{0}( {1} )", ShortName, m_subExpression.ToString());
		}

		public virtual string ShortName
		{
			get
			{
				throw new ApplicationException("must be declared in derived class");
			}
		}
	}
}
