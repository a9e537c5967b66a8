/*
 * Represents a conditional node with three children: the condition, the then-branch and the
 * else-branch. Evaluation picks a branch by the condition's sign. FromTokens reads the children in
 * the same prefix order that ToTokens writes them.
 */
using System;
using System.Collections;

namespace Evolution
{
	public class ExpressionIf : TernaryExpression, IExpression
	{
		public ExpressionIf(int maxDepth, bool allowReferences) : base(maxDepth, allowReferences)
		{
		}

		/// <summary>
		/// The base call builds a depth-1 subtree, which these three assignments then overwrite.
		/// </summary>
		public ExpressionIf(IExpression condition, IExpression thenExpression, IExpression elseExpression) : base(1,true)
		{
			m_subExpressions[0] = condition;
			m_subExpressions[1] = thenExpression;
			m_subExpressions[2] = elseExpression;
		}

		public double Evaluate(PricingData pricingData)
		{
			// Only a strictly positive condition takes the then-branch. Zero, negatives and NaN
			// take the else-branch, so a condition of -0.5 returns the else value.
			if(m_subExpressions[0].Evaluate(pricingData) > 0.0)
				return m_subExpressions[1].Evaluate(pricingData);

			return m_subExpressions[2].Evaluate(pricingData);
		}

		public object Clone()
		{
			return new ExpressionIf((IExpression)m_subExpressions[0].Clone(),
															(IExpression)m_subExpressions[1].Clone(),
															(IExpression)m_subExpressions[2].Clone());
		}
		
		public override string ToString()
		{
			return String.Format("( if {0} then {1} else {2} )", m_subExpressions[0].ToString(),
																												 m_subExpressions[1].ToString(),
																												 m_subExpressions[2].ToString());
		}

		public static IExpression FromTokens(Queue tokens)
		{
			ExpressionIf expr = new ExpressionIf(1, true);
			// Children are read as condition, then-branch, else-branch, the order in which
			// ToTokens writes them.
			expr.m_subExpressions[0] = ExpressionGenerator.FromTokens(tokens);
			expr.m_subExpressions[1] = ExpressionGenerator.FromTokens(tokens);
			expr.m_subExpressions[2] = ExpressionGenerator.FromTokens(tokens);
			return expr;
		}
	
		public ExpressionClass ExpressionClass
		{
			get
			{	
				ExpressionClass topClass = m_subExpressions[0].ExpressionClass;
				ExpressionClass leftClass = m_subExpressions[1].ExpressionClass;
				ExpressionClass rightClass = m_subExpressions[2].ExpressionClass;
			
				// A constant condition is evaluated once against an empty PricingData, and the
				// class of the branch it selects is returned.
				if(topClass == ExpressionClass.Constant)
				{	
					if(m_subExpressions[0].Evaluate(new PricingData()) > 0.0)
						return leftClass;
					
					return rightClass;								
				}

				// Otherwise the branches alone decide, and the higher class wins in the order
				// ComplexVariable, DelayedVariable, Variable, Constant. For example, Variable and
				// DelayedVariable give DelayedVariable.
				if(leftClass == ExpressionClass.ComplexVariable || rightClass == ExpressionClass.ComplexVariable)
					return ExpressionClass.ComplexVariable;

				if(leftClass == ExpressionClass.DelayedVariable || rightClass == ExpressionClass.DelayedVariable)
					return ExpressionClass.DelayedVariable;

				if(leftClass == ExpressionClass.Variable || rightClass == ExpressionClass.Variable)
					return ExpressionClass.Variable;
			
				return ExpressionClass.Constant;
			}
		}

		public bool ContainsReferences 
		{
			get
			{
				return m_subExpressions[0].ContainsReferences 
					|| m_subExpressions[1].ContainsReferences 
					|| m_subExpressions[2].ContainsReferences;
			}
		}

		public override string ShortName
		{
			get
			{
				return "if";
			}
		}
	}
}
