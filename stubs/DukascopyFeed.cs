// Stands in for the Dukascopy quote feed datafeed.dukascopy.com:9999 (raw TCP, ASCII messages
// each ended by a zero byte). Conversation as QuoteList.Test has it: greeting;
// "$connect|EUR/USD:1" gets ten quote lines "EUR/USD|yyyy-MM-dd HH:mm:ss|bid|ask" (one second
// apart, the last at the current second, prices from Store.FxPrice); "$disconnect|EUR/USD" ends it.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
	public static class DukascopyFeed
	{
		public const string Greeting = "$hello|datafeed stand-in";

		public static void Serve(TcpClient client, StandIn standIn)
		{
			NetworkStream stream = client.GetStream();
			Send(stream, Greeting);
			string message;
			while ((message = Read(stream)) != null)
			{
				standIn.Log("feed " + message);
				if (message.StartsWith("$connect|"))
				{
					string name = message.Substring(9);
					if (name.Contains(":")) name = name.Substring(0, name.IndexOf(':'));
					StorePair pair = Store.Pair(name);
					if (pair == null) { Send(stream, "$error|unknown instrument " + name); continue; }
					foreach (string line in QuoteLines(pair, DateTime.UtcNow))
						Send(stream, line);
				}
				else if (message.StartsWith("$disconnect|"))
					break;
				else
					Send(stream, "$error|unknown command");
			}
		}

		/// <summary>The ten lines sent after $connect, for the ten seconds ending at nowUtc.</summary>
		public static string[] QuoteLines(StorePair pair, DateTime nowUtc)
		{
			long now = (long)(nowUtc - new DateTime(1970, 1, 1)).TotalSeconds;
			int decimals = (int)Math.Round(-Math.Log10(pair.Pips));
			string[] lines = new string[10];
			for (int i = 0; i < 10; i++)
			{
				long t = now - 9 + i;
				double bid = Store.FxPrice(pair, t);
				double ask = Store.Round(bid + 2 * pair.Pips, decimals);
				lines[i] = pair.Name + "|" + new DateTime(1970, 1, 1).AddSeconds(t).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) +
					"|" + bid.ToString("F" + decimals, CultureInfo.InvariantCulture) + "|" + ask.ToString("F" + decimals, CultureInfo.InvariantCulture);
			}
			return lines;
		}

		static void Send(NetworkStream stream, string message)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(message + '\0');
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Reads up to a zero byte; null at end of stream.</summary>
		static string Read(NetworkStream stream)
		{
			StringBuilder b = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) > 0) b.Append((char)c);
			return c == -1 && b.Length == 0 ? null : b.ToString();
		}
	}
}
