/*
 * Tests the Evolution formulas by parsing prefix token strings, evaluating them day by day on
 * PricingData, and checking the results, token round trips, mutation bounds, guarded arithmetic,
 * stateful nodes, simplification and the rejection of malformed tokens. Strategy tokens are six
 * '|'-separated parts: StopLoss, StopProfit, expressions A, B and C, then the primary formula.
 * Stateful nodes keep values between Evaluate calls until Reset, so the order of evaluations
 * within a test matters.
 */
using System;
using System.Linq;
using Evolution;
using Xunit;

namespace Tests
{
	public class EvolutionTests
	{
		/// <summary>
		/// Only close and volume are set; the other two constructor arguments stay zero.
		/// </summary>
		static PricingData Price(double close, double volume = 0) => new PricingData(close, volume, 0, 0);

		/// <summary>
		/// Evaluates one parsed instance once per close, in order, so stateful nodes see the closes
		/// as a run; the result has one value per close.
		/// </summary>
		static double[] Run(string tokens, params double[] closes)
		{
			IExpression expression = ExpressionGenerator.FromTokens(tokens);
			return closes.Select(close => expression.Evaluate(Price(close))).ToArray();
		}

		[Fact]
		public void StrategyFromTokens_EvaluatesRunAndWritesSameTokens()
		{
			// a = close, b = volume, c = change of close; primary = a + 2b - c
			string tokens = "0.1|0.5|x|volume|dx|- + a * b const 2 c";
			Strategy strategy = Strategy.FromTokens(tokens);

			var day1 = Price(10, 1);
			// On the first day the change of close is measured from 0, so c is 10 and the result
			// is 10 + 2·1 - 10 = 2.
			Assert.Equal(10 + 2 - 10, strategy.Evaluate(day1));
			Assert.Equal(10, day1.A);  // helpers are stored in the caller's data
			// From here on c is the step from the previous close: 12 - 10 = 2, giving 12 + 4 - 2 =
			// 14.
			Assert.Equal(12 + 4 - 2, strategy.Evaluate(Price(12, 2)));
			Assert.Equal(15 + 6 - 3, strategy.Evaluate(Price(15, 3)));

			strategy.Reset();  // dx starts again from 0
			Assert.Equal(2, strategy.Evaluate(Price(10, 1)));

			Assert.Equal(tokens, strategy.ToTokens());
		}

		[Fact]
		public void RandomStrategiesAndMutations_RoundTripAndEvaluate()
		{
			// Twenty random strategies vary the trees under test; the thirty-day runs assert
			// nothing and only have to finish without throwing.
			for (int n = 0; n < 20; n++)
			{
				var strategy = new Strategy(4);
				string original = strategy.ToTokens();
				var mutation = strategy.GetMutation();
				Assert.Equal(original, strategy.ToTokens());  // the mutation is a changed copy
				Assert.NotEqual(original, mutation.ToTokens());

				foreach (var s in new[] { strategy, mutation })
				{
					Assert.Equal(s.ToTokens(), Strategy.FromTokens(s.ToTokens()).ToTokens());
					// only the primary formula may read a, b and c
					Assert.False(s.ExpressionA.ContainsReferences || s.ExpressionB.ContainsReferences || s.ExpressionC.ContainsReferences);
					Assert.Equal(ExpressionClass.ComplexVariable, s.PrimaryExpression.ExpressionClass);
					for (int day = 0; day < 30; day++)
						s.Evaluate(Price(20 + Math.Sin(day), 1 + day % 3));
				}
			}
		}

		[Fact]
		public void Mutations_NudgeStopLevelsAndWrapALeaf()
		{
			Strategy strategy = Strategy.FromTokens("0.2|1|x|volume|dx|+ x dx");
			// Sixty mutations of the same parent must each keep StopLoss within 10% of 0.2 and
			// StopProfit within 10% of 1.
			for (int n = 0; n < 60; n++)
			{
				Strategy mutation = strategy.GetMutation();  // a leaf part is wrapped, not refused
				Assert.InRange(mutation.StopLoss, 0.18, 0.22);  // moved by about 1%, not scaled away
				Assert.InRange(mutation.StopProfit, 0.9, 1.1);
			}
		}

		[Fact]
		public void GuardedOperators_AvoidInfinityAndNaN()
		{
			Assert.Equal(6, Run("/ x const 0", 6)[0]);  // zero divisor counts as one
			Assert.Equal(0, Run("^ const -8 const 0.5", 0)[0]);  // NaN power becomes 0
			Assert.Equal(0, Run("^ const 10 const 400", 0)[0]);  // overflow becomes 0
			Assert.Equal(0, Run("log const -1", 0)[0]);
			Assert.Equal(-1, Run("sign const -3", 0)[0]);
			Assert.Equal(7, Run("if const 0 const 5 x", 7)[0]); // only a positive condition picks "then"
			Assert.Equal(5, Run("if const 0.1 const 5 x", 7)[0]);
		}

		[Fact]
		public void StatefulNodes_FollowTheRunAndReset()
		{
			IExpression ema = ExpressionGenerator.FromTokens("EMA x const 0.5");
			// The average starts from 0 and moves half the gap each step: 0 + 0.5·(10 - 0) = 5,
			// then 5 + 0.5·(10 - 5) = 7.5.
			Assert.Equal(5, ema.Evaluate(Price(10)));
			Assert.Equal(7.5, ema.Evaluate(Price(10)));
			ema.Reset();
			Assert.Equal(5, ema.Evaluate(Price(10)));

			// Over the closes 100, 104, 100, highest holds 104 once it appears, and lowest holds
			// 100 throughout.
			Assert.Equal(new double[] { 100, 104, 104 }, Run("highest x const 1", 100, 104, 100));
			Assert.Equal(new double[] { 100, 100, 100 }, Run("lowest x const 1", 100, 104, 100));
			double[] trend = Run("trendVariance x const 1", 100, 104, 100);
			Assert.Equal(double.PositiveInfinity, trend[1]);  // needs three values
			Assert.Equal(0.04, trend[2], 10);  // 4% off the line from 100 to 100
			double[] volatility = Run("volatility x const 1", 100, 104, 100);
			Assert.Equal(0, volatility[0]);
			Assert.Equal(4 / (304 / 3.0), volatility[2], 10);  // mean step over mean value
		}

		[Fact]
		public void Delay_ReturnsEarlierValue()
		{
			// The last result, at index 101, is the close at index 1, which is 2.
			double[] delayed = Run("delay x const 1", Enumerable.Range(1, 102).Select(i => (double)i).ToArray());
			Assert.Equal(2, delayed[101]);  // 100 steps back
		}

		[Fact]
		public void Simplify_RewritesTrivialNodes()
		{
			// The root is passed by ref so that a rewrite can replace the root node itself, as
			// when "- dx dx" becomes "const 0".
			string Simplified(string tokens)
			{
				IExpression e = ExpressionGenerator.FromTokens(tokens);
				e.Simplify();
				ExpressionGenerator.SimplifyExpression(ref e);
				return e.ToTokens();
			}
			Assert.Equal("const 0", Simplified("- dx dx"));
			Assert.Equal("const 1", Simplified("/ volume volume"));
			Assert.Equal("volume", Simplified("* const 1 volume"));
			Assert.Equal("const 0", Simplified("* x const 0"));
			Assert.Equal("dx", Simplified("+ const 0 dx"));
			Assert.Equal("x", Simplified("min x x"));
			Assert.Equal("volume", Simplified("if const -1 x volume"));
			Assert.Equal("+ x const 6", Simplified("+ x * const 2 const 3"));  // constant subtree folded

			Assert.Equal(ExpressionClass.Variable, ExpressionGenerator.FromTokens("+ const 1 x").ExpressionClass);
			Assert.Equal(ExpressionClass.DelayedVariable, ExpressionGenerator.FromTokens("EMA x const 0.5").ExpressionClass);
			Assert.Equal(ExpressionClass.ComplexVariable, ExpressionGenerator.FromTokens("+ x dx").ExpressionClass);
			Assert.ThrowsAny<Exception>(() => ExpressionGenerator.GenerateGoodExpression(1, false));
		}

		[Fact]
		public void BadTokens_GiveNull()
		{
			// Malformed input gives null rather than an exception, both for single expressions and
			// for whole strategies.
			Assert.Null(ExpressionGenerator.FromTokens("bogus"));
			Assert.Null(ExpressionGenerator.FromTokens("+ x"));  // operand missing
			Assert.Null(ExpressionGenerator.FromTokens("+ x  x"));  // double space is an empty token
			Assert.Null(ExpressionGenerator.FromTokens("const abc"));

			Assert.Null(Strategy.FromTokens("0.2|1|x|x|x"));  // five parts
			Assert.Null(Strategy.FromTokens("abc|1|x|x|x|+ x dx"));  // bad number
			Assert.Null(Strategy.FromTokens("0|0|bogus|x|x|x"));  // a part that does not read
		}

	}
}
