/*
 * Supplies the shared logic for three-child expression nodes: random construction to a depth
 * limit, depth and node counts, mutation, simplification and prefix tokens. Derived classes add
 * Evaluate and ShortName and declare IExpression, which these members then satisfy. Mutation and
 * simplification rewrite the child slots in place.
 */
using System;

namespace Evolution
{
	public class TernaryExpression 
	{
		public IExpression[] SubExpressions
		{
			get
			{
				return m_subExpressions;
			}
		}

		public int Depth
		{
			get
			{
				return 1 + Math.Max(m_subExpressions[0].Depth, 
											Math.Max(m_subExpressions[1].Depth, m_subExpressions[2].Depth));
			}
		}

		public int NodeCount
		{
			get
			{
				return 1 + m_subExpressions[0].NodeCount 
						 + m_subExpressions[1].NodeCount 
						 + m_subExpressions[2].NodeCount;
			}
		}

		public void Reset()
		{
			foreach(IExpression expr in m_subExpressions)
				expr.Reset();
		}

		/// <summary>
		/// The array always has three slots, and the constructor fills all of them.
		/// </summary>
		protected IExpression[] m_subExpressions = new IExpression[3];

		public TernaryExpression(int maxDepth, bool allowReferences)
		{
			if(maxDepth < 0)
				throw new Exception("bad depth");

			// At depth 0 the children are terminals. Otherwise each child gets one less depth, so
			// maxDepth 2 generates children with depth 1.
			if(maxDepth == 0)
			{
				m_subExpressions[0] = ExpressionGenerator.GenerateTerminal(allowReferences);
				m_subExpressions[1] = ExpressionGenerator.GenerateTerminal(allowReferences);
				m_subExpressions[2] = ExpressionGenerator.GenerateTerminal(allowReferences);
			}
			else
			{
				m_subExpressions[0] = ExpressionGenerator.GenerateExpression(maxDepth-1, allowReferences);
				m_subExpressions[1] = ExpressionGenerator.GenerateExpression(maxDepth-1, allowReferences);
				m_subExpressions[2] = ExpressionGenerator.GenerateExpression(maxDepth-1, allowReferences);
			}								
		}

		public void MutateExpression(ref int timer, bool allowReferences)
		{
			// Each node visited uses one tick, in pre-order. At the node where timer reaches 0,
			// all three children are passed to ExpressionGenerator.MutateExpression.
			if(--timer < 0)
				throw new Exception("timer cant go below zero");

			if(timer == 0)
			{
				ExpressionGenerator.MutateExpression(ref m_subExpressions[0], allowReferences);
				ExpressionGenerator.MutateExpression(ref m_subExpressions[1], allowReferences);
				ExpressionGenerator.MutateExpression(ref m_subExpressions[2], allowReferences);
			}
			else 
			{
				m_subExpressions[0].MutateExpression(ref timer, allowReferences);
				// Once a child's subtree brings timer to 0, the later siblings are skipped. For
				// example, timer 2 arriving here leaves 1 for child 0, and it reaches 0 at child
				// 0.
				if(timer == 0)
					return;
			
				m_subExpressions[1].MutateExpression(ref timer, allowReferences);
				if(timer == 0)
					return;

				m_subExpressions[2].MutateExpression(ref timer, allowReferences);			
			}
		}
				
		public bool Simplify()
		{
			bool simplified = false;

			for(int i=0;i<3;++i)
			{
				// A child that is Constant but not yet a literal is folded into an
				// ExpressionConstant by evaluating it against an empty PricingData.
				if(m_subExpressions[i].ExpressionClass == ExpressionClass.Constant && (m_subExpressions[i] is ExpressionConstant) == false)
				{
					m_subExpressions[i] = new ExpressionConstant(m_subExpressions[i].Evaluate(new PricingData()));		
					simplified = true;
				}
				else
				{
					// Both calls run whatever the earlier results were, because |= does not
					// short-circuit.
					simplified |= ExpressionGenerator.SimplifyExpression(ref m_subExpressions[i]);
					simplified |= m_subExpressions[i].Simplify();
				}
			}

			return simplified;
		}

		public string ToTokens()
		{
			return String.Format("{0} {1} {2} {3}", ShortName,
																				m_subExpressions[0].ToTokens(),
																				m_subExpressions[1].ToTokens(),
																				m_subExpressions[2].ToTokens());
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
