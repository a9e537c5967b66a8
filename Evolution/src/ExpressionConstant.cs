/*
 * Leaf node holding a fixed number, which mutation nudges in place and which is written and read
 * back as a "const" token followed by the number.
 */
using System;

namespace Evolution
{
	public class ExpressionConstant : TerminalExpression, IExpression
	{
		static private System.Random m_random = new System.Random();
		/// <summary>
		/// Without an explicit value the constant is drawn from [-2, 2). This initializer also runs
		/// before the other constructor overwrites the value.
		/// </summary>
		private double m_constant = 4*m_random.NextDouble() - 2;

		public ExpressionConstant()
		{
		}
		public ExpressionConstant(double constant)
		{
			m_constant = constant;
		}

		#region IExpression Members
		public double Evaluate(PricingData pricingData)
		{
			return m_constant;
		}
		public void MutateExpression(ref int timer, bool allowReferences)
		{
			if (--timer < 0)
				throw new Exception("timer can't go below zero");
			// Only the node where the counter reaches exactly zero changes, moving by up to half
			// its own value in either direction. For example, 2 with factor 0.25 and sign +1
			// becomes 2.25, and a constant of 0 never moves.
			if (timer == 0)
			{
				double change = m_constant/2;
				double absFactor = m_random.NextDouble() * m_random.NextDouble();
				double sign = Math.Sign(2*m_random.NextDouble()-1);
				m_constant += absFactor*sign*change;
			}
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Copies the value; the base Clone would build a new random constant instead.
		/// </summary>
		override public object Clone()
		{
			return new ExpressionConstant(m_constant);
		}

		#endregion

		#region IExpression Members


		public override string ToString()
		{
			return m_constant.ToString();
		}

		public override string ToTokens()
		{
			return string.Format("const {0}", m_constant.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		#endregion

		#region IExpression Members


		public static IExpression FromTokens(System.Collections.Queue tokens)
		{
			string representation = (string) tokens.Dequeue();
			if (representation == double.PositiveInfinity.ToString())
			{
				return new ExpressionConstant(double.PositiveInfinity);
			}
			else
			if (representation == double.NegativeInfinity.ToString())
			{
				return new ExpressionConstant(double.NegativeInfinity);
			}
			else
			if (representation == double.NaN.ToString())
			{
				return new ExpressionConstant(double.NaN);
			}

			// Any comma becomes a point before invariant parsing, so "1,5" and "1.5" both give
			// 1.5.
			return new ExpressionConstant(double.Parse(representation.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
		}
		public ExpressionClass ExpressionClass
		{
			get
			{
				return Evolution.ExpressionClass.Constant;
			}
		}
		#endregion

		override public string ShortName
		{
			get
			{
				return "const";
			}
		}
	}
}
