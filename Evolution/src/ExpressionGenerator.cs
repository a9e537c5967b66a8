/*
 * Builds, mutates, parses and tidies expression trees. Random generation walks down from a maximum
 * depth, choosing leaf, binary or ternary nodes and forcing a leaf at depth 0. The "Good" variants
 * repeat generation or mutation until the result is of class ComplexVariable. Mutation works on a
 * clone and passes a countdown timer by reference, so the node where the count reaches zero is the
 * one asked to change. Parsing reads a space-separated prefix string, each node's FromTokens
 * taking its own tokens from a shared queue, while SimplifyExpression rewrites only the root until
 * no identity applies.
 */
using System;
namespace Evolution
{
	public class ExpressionGenerator
	{
	static private System.Random m_random = new System.Random();
		/// <summary>
		/// Keeps drawing whole new trees until one classes as ComplexVariable. A depth below 2
		/// throws before any draw.
		/// </summary>
		static public IExpression GenerateGoodExpression(int maxDepth, bool allowReferences)
		{
			if (maxDepth < 2)
				throw new Exception("bad depth");

			IExpression expression = GenerateExpression(maxDepth, allowReferences);
			// The tree's own Simplify runs first and SimplifyExpression then rewrites the root, so
			// the class check sees the reduced form. For example, if x - x reaches
			// SimplifyExpression it becomes the constant 0, whose class is Constant, so the loop
			// draws again.
			expression.Simplify();
			SimplifyExpression(ref expression);

			while (expression.ExpressionClass != ExpressionClass.ComplexVariable)
			{
				expression = GenerateExpression(maxDepth, allowReferences);
				expression.Simplify();
				SimplifyExpression(ref expression);
			}

			return expression;
		}
		static public IExpression GenerateGoodMutation(IExpression initialExpression, bool allowReferences)
		{
			// About 70% of calls mutate one node of a copy; the rest wrap the unchanged copy in an
			// if with a fresh condition and a constant 0 else branch. A lone leaf has no node below
			// it to change, so it is always wrapped.
			if (initialExpression.NodeCount > 1 && m_random.NextDouble() < 0.7)
			{
				IExpression newExpression = (IExpression) initialExpression.Clone();
				newExpression.Reset();
				// The timer runs from 1 to NodeCount and picks one node in the copy's counting
				// order; for a 5-node tree, Next(1, 6) yields 1 to 5.
				int timer = m_random.Next(1, newExpression.NodeCount + 1);
				newExpression.MutateExpression(ref timer, allowReferences);

				// Starts again from a fresh clone when the tokens did not change or the result is
				// not ComplexVariable. The tokens stay the same when, for example, the timer
				// landed on a leaf such as x that has nothing to change.
				while (newExpression.ToTokens() == initialExpression.ToTokens() ||
					newExpression.ExpressionClass != ExpressionClass.ComplexVariable)
				{
					newExpression = (IExpression) initialExpression.Clone();
					newExpression.Reset();
					timer = m_random.Next(1, newExpression.NodeCount + 1);
					newExpression.MutateExpression(ref timer, allowReferences);
					newExpression.Simplify();
					SimplifyExpression(ref newExpression);
				}

				return newExpression;
			}
			else
			{
				// The condition gets depth 2 or the original's depth, whichever is larger, so a
				// depth-4 tree gets a depth-4 condition. Reset clears any state the copy carried.
				IExpression clone = (IExpression) initialExpression.Clone();
				clone.Reset();
				return new ExpressionIf(
					GenerateGoodExpression(Math.Max(2, initialExpression.Depth), allowReferences),
					clone,
					new ExpressionConstant(0));
			}
		}

		/// <summary>
		/// Depth 0 always gives a leaf. Otherwise a draw below 0.3 gives a leaf, a draw from 0.3 up
		/// to 0.95 a binary node and a draw from 0.95 a ternary one, with each child built for
		/// maxDepth - 1.
		/// </summary>
		static public IExpression GenerateExpression(int maxDepth, bool allowReferences)
		{
			if (maxDepth < 0)
			{
				throw new Exception("bad depth");
			}
			else if (maxDepth == 0)
			{
				return GenerateTerminal(allowReferences);
			}

			double expressionClass = m_random.NextDouble();
			if (expressionClass < 0.3)
			{
				return GenerateTerminal(allowReferences);
			}
			else if (expressionClass < 0.3)
			{
				return GenerateUnary(maxDepth, allowReferences);
			}
			else if (expressionClass < 0.95)
			{
				return GenerateBinary(maxDepth, allowReferences);
			}
			else
			{
				return GenerateTernary(maxDepth, allowReferences);
			}
		}

		/// <summary>
		/// Without references only cases 0 to 6 can be drawn, so a, b and c appear only in trees
		/// that are allowed to read them.
		/// </summary>
		static public IExpression GenerateTerminal(bool allowReferences)
		{
			int numTerminals = allowReferences ? 10 : 7;

			switch (m_random.Next(numTerminals))
			{
				case 0: return new ExpressionX();
				case 1: return new ExpressionChangeX();
				case 2: return new ExpressionConstant();
				// An EMA over the close, with its constant in [0.01, 1.01).
				case 3: return new ExpressionEMA(new ExpressionX(), new ExpressionConstant(m_random.NextDouble() + 0.01));
				case 4: return new ExpressionVolume();
				case 5: return new ExpressionDividend();
				case 6: return new ExpressionReturn();
				case 7: return new ExpressionA();
				case 8: return new ExpressionB();
				case 9: return new ExpressionC();
				default: return null;
			}
		}
		/// <summary>
		/// Builds a one-child node whose child gets one level less; depth 0 falls back to a leaf.
		/// </summary>
		static public IExpression GenerateUnary(int maxDepth, bool allowReferences)
		{
			if (maxDepth < 0)
			{
				throw new Exception("bad depth");
			}
			else if (maxDepth == 0)
			{
				return GenerateTerminal(allowReferences);
			}

			switch (m_random.Next(3))
			{
				case 0: return new ExpressionAbs(maxDepth-1, allowReferences);
				case 1: return new ExpressionLog(maxDepth-1, allowReferences);
				case 2: return new ExpressionSign(maxDepth-1, allowReferences);
				default: return null;
			}
		}
		/// <summary>
		/// Picks one of 14 two-child node types with equal odds, each built with maxDepth - 1;
		/// depth 0 gives a leaf instead.
		/// </summary>
		static public IExpression GenerateBinary(int maxDepth, bool allowReferences)
		{
			if (maxDepth < 0)
			{
				throw new Exception("bad depth");
			}
			else if (maxDepth == 0)
			{
				return GenerateTerminal(allowReferences);
			}

			switch (m_random.Next(14))
			{
				case 0: return new ExpressionSum(maxDepth - 1, allowReferences);
				case 1: return new ExpressionDifference(maxDepth - 1, allowReferences);
				case 2: return new ExpressionProduct(maxDepth - 1, allowReferences);
				case 3: return new ExpressionQuotient(maxDepth - 1, allowReferences);
				case 4: return new ExpressionPower(maxDepth - 1, allowReferences);
				case 5: return new ExpressionMin(maxDepth - 1, allowReferences);
				case 6: return new ExpressionMax(maxDepth - 1, allowReferences);
				case 7: return new ExpressionEMA(maxDepth - 1, allowReferences);
				case 8: return new ExpressionEMV(maxDepth - 1, allowReferences);
				case 9: return new ExpressionDelay(maxDepth - 1, allowReferences);
				case 10: return new ExpressionVolatility(maxDepth - 1, allowReferences);
				case 11: return new ExpressionHighest(maxDepth - 1, allowReferences);
				case 12: return new ExpressionLowest(maxDepth - 1, allowReferences);
				case 13: return new ExpressionTrendVariance(maxDepth - 1, allowReferences);
				default: return null;
			}
		}
		/// <summary>
		/// Half the time builds a general if node; otherwise builds an if whose condition is a
		/// random difference and whose branches are the constants 1 and 0.
		/// </summary>
		static public IExpression GenerateTernary(int maxDepth, bool allowReferences)
		{
			if (maxDepth < 0)
			{
				throw new Exception("bad depth");
			}
			else if (maxDepth == 0)
			{
				return GenerateTerminal(allowReferences);
			}

			switch (m_random.Next(2))
			{
				case 0: return new ExpressionIf(maxDepth - 1, allowReferences);
				case 1: return new ExpressionIf(
					new ExpressionDifference(maxDepth-1, allowReferences),
					new ExpressionConstant(1),
					new ExpressionConstant(0));
				default: return null;
			}
		}

		/// <summary>
		/// Replaces the whole tree with a fresh one allowed one more level of depth, redrawing
		/// while its printed form equals the old one's. For example, a depth-3 tree is replaced by
		/// a random tree limited to depth 4.
		/// </summary>
		static public void MutateExpression(ref IExpression expression, bool allowReferences)
		{
			IExpression oldExpression = expression;
			IExpression newExpression;
			for(newExpression = ExpressionGenerator.GenerateExpression(expression.Depth+1, allowReferences);
				newExpression.ToString()==oldExpression.ToString();
				newExpression = ExpressionGenerator.GenerateExpression(expression.Depth+1, allowReferences))
			{}
				expression = newExpression;
		}

		/// <summary>
		/// Reads one node in prefix order: the first token picks the type, and that type's
		/// FromTokens takes its own operands from the same queue, so "const 0.5" is consumed whole.
		/// Any failure is logged with the token read at this level and rethrown as
		/// ArgumentException.
		/// </summary>
		static public IExpression FromTokens(System.Collections.Queue tokens)
		{
			string thisToken = string.Empty;

			try
			{
				string token = (string) tokens.Dequeue();
				thisToken = token;				
				switch (token)
				{
					case "x": return ExpressionX.FromTokens(tokens);
					case "a": return ExpressionA.FromTokens(tokens);
					case "b": return ExpressionB.FromTokens(tokens);
					case "c": return ExpressionC.FromTokens(tokens);
					case "dx": return ExpressionChangeX.FromTokens(tokens);
					case "volume": return ExpressionVolume.FromTokens(tokens);
					case "dividend": return ExpressionDividend.FromTokens(tokens);
					case "return": return ExpressionReturn.FromTokens(tokens);
					case "const": return ExpressionConstant.FromTokens(tokens);
					case "abs": return ExpressionAbs.FromTokens(tokens);
					case "log": return ExpressionLog.FromTokens(tokens);
					case "sign": return ExpressionSign.FromTokens(tokens);
					case "+": return ExpressionSum.FromTokens(tokens);
					case "-": return ExpressionDifference.FromTokens(tokens);
					case "*": return ExpressionProduct.FromTokens(tokens);
					case "/": return ExpressionQuotient.FromTokens(tokens);
					case "^": return ExpressionPower.FromTokens(tokens);
					case "min": return ExpressionMin.FromTokens(tokens);
					case "max": return ExpressionMax.FromTokens(tokens);
					case "EMA": return ExpressionEMA.FromTokens(tokens);
					case "EMV": return ExpressionEMV.FromTokens(tokens);
					case "delay": return ExpressionDelay.FromTokens(tokens);
					case "volatility": return ExpressionVolatility.FromTokens(tokens);
					case "highest": return ExpressionHighest.FromTokens(tokens);
					case "lowest": return ExpressionLowest.FromTokens(tokens);
					case "trendReturn": return ExpressionTrendReturn.FromTokens(tokens);
					case "trendVariance": return ExpressionTrendVariance.FromTokens(tokens);
					case "if": return ExpressionIf.FromTokens(tokens);
					default: throw new Exception("unknown expression");
				}
			}
			catch
			{
				Utilities.Log.Msg("exception in FromTokens " + thisToken);
				throw new ArgumentException("exception", thisToken);
			}
		}

		/// <summary>
		/// Splits on single spaces, so a double space yields an empty token, which matches no type.
		/// Every failure, such as running out of tokens, is logged and returns null instead of
		/// throwing.
		/// </summary>
		static public IExpression FromTokens(string tokenString)
		{
			System.Collections.Queue tokens;
			string[] tokenStringArray;

			try
			{
				tokens = new System.Collections.Queue();

				tokenStringArray = tokenString.Split(' ');
				foreach (string s in tokenStringArray)
				{
					tokens.Enqueue(s);
				}

				return ExpressionGenerator.FromTokens(tokens);
			}
			catch
			{
				Utilities.Log.Msg("exception in FromTokens");
				return null;
			}
		}

		/// <summary>
		/// Rewrites only the root node, using identities on its direct children, and loops until no
		/// rule fires. It reports whether anything changed. Identical children are found by
		/// comparing their ToString output.
		/// </summary>
		static public bool SimplifyExpression(ref IExpression expression)
		{
			bool changedThisExpression = true, changedSomething = false;
			while (changedThisExpression)
			{
				changedThisExpression = false;

				if (expression is ExpressionSum)
				{
					ExpressionSum expressionSum = expression as ExpressionSum;

					if (expressionSum.SubExpressions[0] is ExpressionConstant)
					{
						ExpressionConstant expressionConstant0 = expressionSum.SubExpressions[0] as ExpressionConstant;
						// Constants ignore their argument, so an empty PricingData is enough to
						// read their value. If the left child is a non-zero constant, the right
						// child is not checked.
						if(expressionConstant0.Evaluate(new PricingData())==0)
						{
							expression = expressionSum.SubExpressions[1];
							changedThisExpression = true;
						}
					}
					else if (expressionSum.SubExpressions[1] is ExpressionConstant)
					{
						ExpressionConstant expressionConstant1 = expressionSum.SubExpressions[1] as ExpressionConstant;
						if(expressionConstant1.Evaluate(new PricingData())==0)
						{
							expression = expressionSum.SubExpressions[0];
							changedThisExpression = true;
						}
					}

				}
				else if (expression is ExpressionDifference)
				{
					ExpressionDifference expressionDifference = expression as ExpressionDifference;

					string subExpression0 = expressionDifference.SubExpressions[0].ToString();
					string subExpression1 = expressionDifference.SubExpressions[1].ToString();

					// Example: x - x becomes the constant 0, and x - 0 becomes x.
					if (subExpression0.CompareTo(subExpression1)==0)
					{
						expression = new ExpressionConstant(0);
						changedThisExpression = true;
					}
					else if (expressionDifference.SubExpressions[1] is ExpressionConstant)
					{
						ExpressionConstant expressionConstant1 = expressionDifference.SubExpressions[1] as ExpressionConstant;
						if(expressionConstant1.Evaluate(new PricingData())==0)
						{
							expression = expressionDifference.SubExpressions[0];
							changedThisExpression = true;
						}
					}
				}
				else if (expression is ExpressionQuotient)
				{
					ExpressionQuotient expressionQuotient = expression as ExpressionQuotient;

					string subExpression0 = expressionQuotient.SubExpressions[0].ToString();
					string subExpression1 = expressionQuotient.SubExpressions[1].ToString();

					// Example: x / x becomes 1, and x / 1 becomes x.
					if (subExpression0.CompareTo(subExpression1) == 0)
					{
						expression = new ExpressionConstant(1);
						changedThisExpression = true;
					}
					else if (expressionQuotient.SubExpressions[1] is ExpressionConstant)
					{
						ExpressionConstant expressionConstant1 = expressionQuotient.SubExpressions[1] as ExpressionConstant;
						if(expressionConstant1.Evaluate(new PricingData())==1)
						{
							expression = expressionQuotient.SubExpressions[0];
							changedThisExpression = true;
						}
					}
				}
				else if (expression is ExpressionProduct)
				{
					ExpressionProduct expressionProduct = expression as ExpressionProduct;

					string subExpression0 = expressionProduct.SubExpressions[0].ToString();
					string subExpression1 = expressionProduct.SubExpressions[1].ToString();

					// Both children are checked against the original node, so the right-hand rule
					// can overwrite the left's result. For example, 0 * 1 first gives 0, then the
					// right-hand 1 replaces it with the left child, which is also 0.
					if (expressionProduct.SubExpressions[0] is ExpressionConstant)
					{
						ExpressionConstant constant0 = expressionProduct.SubExpressions[0] as ExpressionConstant;
						if(constant0.Evaluate(new PricingData())==0)
						{
							expression = new ExpressionConstant(0);
							changedThisExpression = true;
						}
						else if(constant0.Evaluate(new PricingData())==1)
						{
							expression = expressionProduct.SubExpressions[1];
							changedThisExpression = true;
						}
					}

					if (expressionProduct.SubExpressions[1] is ExpressionConstant)
					{
						ExpressionConstant constant1 = expressionProduct.SubExpressions[1] as ExpressionConstant;
						if(constant1.Evaluate(new PricingData())==0)
						{
							expression = new ExpressionConstant(0);
							changedThisExpression = true;
						}
						else if(constant1.Evaluate(new PricingData())==1)
						{
							expression = expressionProduct.SubExpressions[0];
							changedThisExpression = true;
						}
					}
				}
				else if (expression is ExpressionMin || expression is ExpressionMax)
				{
					BinaryExpression expressionBinary = expression as BinaryExpression;

					string subExpression0 = expressionBinary.SubExpressions[0].ToString();
					string subExpression1 = expressionBinary.SubExpressions[1].ToString();

					// min(x, x) and max(x, x) both reduce to x.
					if (subExpression0.CompareTo(subExpression1) == 0)
					{
						expression = expressionBinary.SubExpressions[0];
						changedThisExpression = true;
					}
				}
				else if (expression is ExpressionIf)
				{
					ExpressionIf expressionIf = expression as ExpressionIf;

					// A constant condition chooses a branch outright: above zero keeps the second
					// child, and zero or below keeps the third, so if(0.5, x, 0) becomes x.
					if (expressionIf.SubExpressions[0] is ExpressionConstant)
					{
						ExpressionConstant expressionConstant = expressionIf.SubExpressions[0] as ExpressionConstant;
						double value = expressionConstant.Evaluate(new PricingData());
						if (value > 0)
						{
							expression = expressionIf.SubExpressions[1];
						}
						else
						{
							expression = expressionIf.SubExpressions[2];
						}
						changedThisExpression = true;
					}
				}
				// Another pass follows because the new root may itself match a rule. For example,
				// 0 + (x - x) becomes x - x and then the constant 0.
				if (changedThisExpression)
					changedSomething = true;
			}

			return changedSomething;
		}
	}
}
