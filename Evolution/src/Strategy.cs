/*
 * A trading strategy made of stop-loss and stop-profit levels and four expression trees: three
 * helpers whose results feed the primary tree through PricingData.A, B and C. New strategies come
 * from random generation, GetMutation derives a changed copy, and ToTokens and FromTokens convert
 * to and from a '|'-separated string. XML serialization skips the trees and carries them through
 * the string properties instead. Reset must be called before a new series so stateful nodes start
 * clean.
 */
using System;
using System.Xml.Serialization;

namespace Evolution
{
	[Serializable]
	public class Strategy : System.ICloneable
	{
		/// <summary>
		/// Defaults for newly generated strategies; GetMutation scales these levels by about 1% at
		/// a time.
		/// </summary>
		private double m_stopLoss = 0.2, m_stopProfit = 1;
		/// <summary>
		/// The three helpers are generated without references so they cannot read a, b or c; only
		/// the primary expression may.
		/// </summary>
		private	IExpression m_expressionA, m_expressionB, m_expressionC, m_primaryExpression;

		static private System.Random m_random = new System.Random();

		public Strategy()
		{
			int maxDepth = 6;

			m_expressionA = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_expressionB = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_expressionC = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_primaryExpression = ExpressionGenerator.GenerateGoodExpression(maxDepth, true);
		}
		public Strategy(int maxDepth)
		{
			m_expressionA = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_expressionB = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_expressionC = ExpressionGenerator.GenerateGoodExpression(maxDepth, false);
			m_primaryExpression = ExpressionGenerator.GenerateGoodExpression(maxDepth, true);
		}

		/// <summary>
		/// Order matters here. The helpers run first and their results are written into the
		/// caller's PricingData, which is changed as a side effect, before the primary expression
		/// reads them as a, b and c.
		/// </summary>
		public double Evaluate(PricingData pricingData)
		{
			double a = m_expressionA.Evaluate(pricingData);
			double b = m_expressionB.Evaluate(pricingData);
			double c = m_expressionC.Evaluate(pricingData);
			pricingData.A = a;
			pricingData.B = b;
			pricingData.C = c;
			return m_primaryExpression.Evaluate(pricingData);
		}

		public double StopLoss
		{
			get
			{
				return m_stopLoss;
			}
			set
			{
				m_stopLoss = value;
			}
		}
		public double StopProfit
		{
			get
			{
				return m_stopProfit;
			}
			set
			{
				m_stopProfit = value;
			}
		}
		[XmlIgnore]
		public IExpression ExpressionA
		{
			get
			{
				return m_expressionA;
			}
			set
			{
				m_expressionA = value;
			}
		}
		[XmlIgnore]
		public IExpression ExpressionB
		{
			get
			{
				return m_expressionB;
			}
			set
			{
				m_expressionB = value;
			}
		}
		[XmlIgnore]
		public IExpression ExpressionC
		{
			get
			{
				return m_expressionC;
			}
			set
			{
				m_expressionC = value;
			}
		}
		[XmlIgnore]
		public IExpression PrimaryExpression
		{
			get
			{
				return m_primaryExpression;
			}
			set
			{
				m_primaryExpression = value;
			}
		}

		/// <summary>
		/// The XML-visible form of a tree. Setting it parses the tokens, and a string that does not
		/// parse leaves the expression null.
		/// </summary>
		public string ExpressionAString
		{
			get
			{
				return m_expressionA.ToTokens();
			}
			set
			{
				m_expressionA = ExpressionGenerator.FromTokens(value);
			}
		}
		public string ExpressionBString
		{
			get
			{
				return m_expressionB.ToTokens();
			}
			set
			{
				m_expressionB = ExpressionGenerator.FromTokens(value);
			}
		}
		public string ExpressionCString
		{
			get
			{
				return m_expressionC.ToTokens();
			}
			set
			{
				m_expressionC = ExpressionGenerator.FromTokens(value);
			}
		}
		public string PrimaryExpressionString
		{
			get
			{
				return m_primaryExpression.ToTokens();
			}
			set
			{
				m_primaryExpression = ExpressionGenerator.FromTokens(value);
			}
		}

		/// <summary>
		/// Clones the strategy, then applies one of six equally likely changes to the copy, leaving
		/// this strategy as it was.
		/// </summary>
		public Strategy GetMutation()
		{
			Strategy newStrategy = (Strategy) this.Clone();
			double r;

			switch (m_random.Next(6))
			{
				case 0:
					// The Gaussian draw is divided by 100, so the level moves by about 1%; for
					// example, a draw of 5 turns 0.2 into 0.21.
					r = Utilities.Statistics.GetGaussDistributedRandomNumber() / 100;
					// Abs keeps the level positive even for a large negative draw; stop loss is
					// then capped at 1.
					newStrategy.m_stopLoss *= Math.Abs(1 + r);
					if (newStrategy.m_stopLoss > 1)
						newStrategy.m_stopLoss = 1;
					break;
				case 1:
					r = Utilities.Statistics.GetGaussDistributedRandomNumber() / 100;
					// Stop profit gets the same scaling but has no upper cap.
					newStrategy.m_stopProfit *= Math.Abs(1 + r);
					break;
				case 2:
					newStrategy.m_expressionA = ExpressionGenerator.GenerateGoodMutation(newStrategy.m_expressionA, false);
					break;
				case 3:
					newStrategy.m_expressionB = ExpressionGenerator.GenerateGoodMutation(newStrategy.m_expressionB, false);
					break;
				case 4:
					newStrategy.m_expressionC = ExpressionGenerator.GenerateGoodMutation(newStrategy.m_expressionC, false);
					break;
				case 5:
					newStrategy.m_primaryExpression = ExpressionGenerator.GenerateGoodMutation(newStrategy.m_primaryExpression, true);
					break;
			}

			return newStrategy;
		}

		/// <summary>
		/// Clears per-series state in all four trees, such as the previous close kept by a "dx"
		/// node.
		/// </summary>
		public void Reset()
		{
			m_expressionA.Reset();
			m_expressionB.Reset();
			m_expressionC.Reset();
			m_primaryExpression.Reset();
		}
		/// <summary>
		/// Produces stopLoss|stopProfit|A|B|C|primary, the six-part layout that FromTokens expects.
		/// </summary>
		public string ToTokens()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Numbers are written with the invariant culture's '.', so a string reads the same
			// under any culture; FromTokens also takes the ',' of strings written before.
			sb.Append(m_stopLoss.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|");
			sb.Append(m_stopProfit.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|");
			sb.Append(m_expressionA.ToTokens() + "|");
			sb.Append(m_expressionB.ToTokens() + "|");
			sb.Append(m_expressionC.ToTokens() + "|");
			sb.Append(m_primaryExpression.ToTokens());
			return sb.ToString();
		}

		static public Strategy FromTokens(string tokens)
		{
			try
			{
				string[] lines = tokens.Split('|');
				if (lines.Length != 6)
				{
					Utilities.Log.Msg("only lines: " + lines.Length);
					Utilities.Log.Msg("not enough in: <<<" + tokens + ">>>");
					return null;
				}
				// The parameterless constructor generates random trees, and all of them are
				// replaced below.
				Strategy strategy = new Strategy();
				strategy.m_stopLoss = double.Parse(lines[0].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
				strategy.m_stopProfit = double.Parse(lines[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
				strategy.m_expressionA = ExpressionGenerator.FromTokens(lines[2]);
				strategy.m_expressionB = ExpressionGenerator.FromTokens(lines[3]);
				strategy.m_expressionC = ExpressionGenerator.FromTokens(lines[4]);
				strategy.m_primaryExpression = ExpressionGenerator.FromTokens(lines[5]);
				// ExpressionGenerator.FromTokens returns null rather than throwing, so each tree
				// is checked here.
				if (strategy.m_expressionA == null || strategy.m_expressionB == null || strategy.m_expressionC == null || strategy.m_primaryExpression == null)
					return null;
				return strategy;
			}
			catch (Exception e)
			{
				Utilities.Log.Msg(e.ToString());
				// A parse failure gives null, as do a wrong part count and a part that does not read.
				return null;
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Each tree is cloned rather than shared, so GetMutation can replace or mutate the copy's
		/// trees.
		/// </summary>
		public object Clone()
		{
			Strategy newStrategy = new Strategy();
			newStrategy.m_stopLoss = this.m_stopLoss;
			newStrategy.m_stopProfit = this.m_stopProfit;
			newStrategy.m_expressionA = (IExpression) this.m_expressionA.Clone();
			newStrategy.m_expressionB = (IExpression) this.m_expressionB.Clone();
			newStrategy.m_expressionC = (IExpression) this.m_expressionC.Clone();
			newStrategy.m_primaryExpression = (IExpression) this.m_primaryExpression.Clone();
			return newStrategy;
		}

		#endregion
	}
}
