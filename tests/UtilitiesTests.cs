using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Utilities;
using Xunit;

namespace Tests
{
	public class UtilitiesTests
	{
		[Fact]
		public void Encryption_RoundTripsStrategyTokensAndRejectsDamage()
		{
			string tokens = new Evolution.Strategy(5).ToTokens();  // usually well over one 100-byte chunk
			string encrypted = Encryption.Encrypt(tokens);

			Assert.NotEqual(tokens, encrypted);
			Convert.FromBase64String(encrypted);  // plain Base64 text
			Assert.Equal(tokens, Encryption.Decrypt(encrypted));
			Assert.Equal("", Encryption.Decrypt(Encryption.Encrypt("")));

			// damaged text is rejected, not decoded into something else
			Assert.ThrowsAny<Exception>(() => Encryption.Decrypt("!!" + encrypted));
			Assert.ThrowsAny<Exception>(() => Encryption.Decrypt(encrypted.Substring(0, encrypted.Length - 4)));
		}

		[Fact]
		public void Conversion_HexListsAndStreams()
		{
			Assert.Equal("14A5", Conversion.StringToHex("AZ"));  // low nibble first: 'A' = 0x41, 'Z' = 0x5A
			Assert.Equal("Hello, world", Conversion.HexToString(Conversion.StringToHex("Hello, world")));
			Assert.Throws<ApplicationException>(() => Conversion.HexToString("14A"));
			Assert.Throws<ArgumentException>(() => Conversion.HexToString("14a5"));

			ArrayList parts = Conversion.SplitIntoSubLists(new ArrayList { 1, 2, 3, 4, 5 }, 2);
			Assert.Equal(new[] { 2, 2, 1 }, parts.Cast<ArrayList>().Select(p => p.Count));
			Assert.Equal(5, ((ArrayList)parts[2])[0]);
			Assert.Empty(Conversion.SplitIntoSubLists(new ArrayList(), 2));

			ArrayList lines = Conversion.ConvertToStrings(new MemoryStream(Encoding.ASCII.GetBytes("a,b\r\nc\n\nd")));
			Assert.Equal(new object[] { "a,b", "c", "", "d" }, lines.ToArray());
		}

		[Fact]
		public void Statistics_AverageAndStandardDeviation()
		{
			var values = new ArrayList { 2.0, 4.0, 4.0, 4.0, 5.0, 5.0, 7.0, 9.0 };
			Assert.Equal(5, Statistics.GetAverage(values));
			Assert.Equal(2, Statistics.GetStandardDeviation(values));  // population standard deviation
			Assert.Equal(0, Statistics.GetAverage(new ArrayList()));
			Assert.Equal(double.PositiveInfinity, Statistics.GetStandardDeviation(new ArrayList()));

			var stats = new MinMaxAvg();
			foreach (double v in new[] { -3.0, 1.0, 5.0 })
				stats.Add(v);
			Assert.Equal(new double[] { -3, 5, 1, 3 }, new double[] { stats.Minimum, stats.Maximum, stats.Average, stats.Count });
			Assert.Equal(0, new MinMaxAvg().Average);

			var draws = new ArrayList();
			for (int i = 0; i < 10000; i++)
				draws.Add(Statistics.GetGaussDistributedRandomNumber());
			Assert.InRange(Statistics.GetAverage(draws), -0.1, 0.1);  // standard normal: centred
			Assert.InRange(Statistics.GetStandardDeviation(draws), 0.9, 1.1);  // and of deviation 1
		}

		[Fact]
		public void ExponentialMovingAverageAndVariance_WeighRecentTicks()
		{
			var ema = new ExponentialMovingAverage { Tau = 60 };
			ema.AddTick(0, 10);
			Assert.Equal(10, ema.Value);  // first tick starts the average
			ema.AddTick(60000, 20);  // one tau later
			Assert.Equal(20 - 10 * Math.Exp(-1), ema.Value, 10);
			double before = ema.Value;
			ema.AddTick(30000, 1000);  // time going back counts as no time
			Assert.Equal(before, ema.Value, 10);

			var emv = new ExponentialMovingVariance { Tau = 1 };
			for (int i = 0; i < 2000; i++)
				emv.AddTick(i * 100, i % 2 == 0 ? 10 : 20);  // 0.1 s apart, 10 ticks per tau
			Assert.Equal(5, emv.Value, 0);  // spread of an alternating 10, 20 series

			var steady = new ExponentialMovingVariance { Tau = 60 };
			steady.AddTick(0, 100);
			steady.AddTick(1000, 100);
			Assert.Equal(0, steady.Value, 10);  // a constant series has no spread from its first tick
		}

		[Fact]
		public void Interpolation_MiddlePriceAndRandomSample()
		{
			Assert.Equal(15, Interpolation.Interpolate(0, 5, 10, 10, 20));
			Assert.Equal(30, Interpolation.Interpolate(0, 20, 10, 10, 20));  // extrapolates
			Assert.Equal(10, Interpolation.Interpolate(3, 7, 3, 10, 20));  // no span gives the first value

			var middle = new MiddlePrice { Bid = 4 };
			Assert.Equal(0, middle.Middle);  // needs both sides
			middle.Ask = 9;
			Assert.Equal(6, middle.Middle);  // geometric mean

			double[] sample = new RandomSample(500, 200).Values;
			Assert.Equal(200, sample[0]);
			for (int i = 1; i < sample.Length; i++)
				Assert.InRange(Math.Abs(sample[i] - sample[i - 1]), 0, 1.0);  // at most half of 1% of 200
		}
	}
}
