/*
 * Declares the contract for expression tree nodes, with the ExpressionClass categories that
 * ExpressionIf ranks from Constant up to ComplexVariable.
 */
using System;

namespace Evolution 
{
	public enum ExpressionClass
	{
		Constant,
		Variable,
		DelayedVariable,
		ComplexVariable
	}
	
	public interface IExpression : ICloneable
	{
		int Depth { get; }
		int NodeCount { get; }
		ExpressionClass ExpressionClass { get; }
		string ShortName { get; }
		bool ContainsReferences { get; }
		/// <summary>
		/// timer is passed by reference so that its countdown carries on across every node visited.
		/// </summary>
		void MutateExpression(ref int timer, bool allowReferences);
		string ToString();
		bool Simplify();
		double Evaluate(PricingData pricingData);
		void Reset();
		string ToTokens();
	}
}
