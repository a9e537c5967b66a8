// Stands in for no server by itself: it starts and stops all the stand-ins (the HTTP proxy for
// Yahoo, Island and Dukascopy SOAP; the licence and feedback server; SMTP; the Dukascopy TCP
// feed; tickStation), each on 127.0.0.1 only.
//   standalone: mono Stubs.exe --data DIR [--proxy-port N] [--licence-port N] [--smtp-port N]
//               [--feed-port N] [--tickstation-port N]        (runs until killed)
//   in tests:   using (var s = Stubs.StandIn.Start(dir)) { ... s.ProxyPort ... }
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
	public class StandInOptions
	{
		// Port 0 picks any free port. The feed (9999) and tickStation (11000) ports are fixed in
		// the program, and Mono's System.Web.Mail always sends to SMTP port 25.
		public int ProxyPort = 8888, LicencePort = 9090, SmtpPort = 25, FeedPort = 9999, TickStationPort = 11000;
		/// <summary>Echo each logged line to the console.</summary>
		public bool Verbose;
	}

	public class StandIn : IDisposable
	{
		public int ProxyPort { get; private set; }
		public int LicencePort { get; private set; }
		public int SmtpPort { get; private set; }
		public int FeedPort { get; private set; }
		public int TickStationPort { get; private set; }
		public string DataDir { get; private set; }
		public string MailDir { get { return Path.Combine(DataDir, "mail"); } }
		public string FeedbackFile { get { return Path.Combine(DataDir, "feedback.txt"); } }
		/// <summary>Value for http_proxy, or for new WebProxy(...).</summary>
		public string ProxyUrl { get { return "http://127.0.0.1:" + ProxyPort + "/"; } }

		/// <summary>Hits counted by the Island quote server.</summary>
		public long IslandHits;

		readonly List<TcpListener> m_listeners = new List<TcpListener>();
		readonly List<string> m_log = new List<string>();
		bool m_verbose;

		/// <summary>What the stand-ins saw, one line per request or message.</summary>
		public string[] LogLines { get { lock (m_log) return m_log.ToArray(); } }

		public void Log(string line)
		{
			lock (m_log) m_log.Add(line);
			if (m_verbose) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
		}

		public static StandIn Start(string dataDir)
		{
			return Start(dataDir, new StandInOptions());
		}

		public static StandIn Start(string dataDir, StandInOptions options)
		{
			StandIn s = new StandIn { DataDir = Path.GetFullPath(dataDir), m_verbose = options.Verbose };
			Directory.CreateDirectory(s.MailDir);
			try
			{
				s.ProxyPort = s.Listen("proxy", options.ProxyPort, HttpProxy.Serve);
				s.LicencePort = s.Listen("licence", options.LicencePort, LicenceServer.Serve);
				s.SmtpPort = s.Listen("smtp", options.SmtpPort, SmtpServer.Serve);
				s.FeedPort = s.Listen("feed", options.FeedPort, DukascopyFeed.Serve);
				s.TickStationPort = s.Listen("tickStation", options.TickStationPort, TickStation.Serve);
			}
			catch
			{
				s.Stop();
				throw;
			}
			return s;
		}

		int Listen(string name, int port, Action<TcpClient, StandIn> serve)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			lock (m_listeners) m_listeners.Add(listener);
			Thread accept = new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = listener.AcceptTcpClient(); }
					catch (Exception) { return; } // listener stopped
					Thread session = new Thread(() =>
					{
						try
						{
							client.ReceiveTimeout = 60000;
							serve(client, this);
						}
						catch (Exception e) { Log(name + ": " + e.GetType().Name + ": " + e.Message); }
						finally { client.Close(); }
					});
					session.IsBackground = true;
					session.Start();
				}
			});
			accept.IsBackground = true;
			accept.Name = "stand-in " + name;
			accept.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			lock (m_listeners)
			{
				foreach (TcpListener l in m_listeners) l.Stop();
				m_listeners.Clear();
			}
		}

		public void Dispose()
		{
			Stop();
		}

		public static int Main(string[] args)
		{
			StandInOptions options = new StandInOptions { Verbose = true };
			string dataDir = "stand-in-data";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				int port;
				int.TryParse(args[i + 1], out port);
				switch (args[i])
				{
					case "--data": dataDir = args[i + 1]; break;
					case "--proxy-port": options.ProxyPort = port; break;
					case "--licence-port": options.LicencePort = port; break;
					case "--smtp-port": options.SmtpPort = port; break;
					case "--feed-port": options.FeedPort = port; break;
					case "--tickstation-port": options.TickStationPort = port; break;
					default:
						Console.Error.WriteLine("unknown option " + args[i]);
						return 2;
				}
			}
			if (args.Length % 2 != 0)
			{
				Console.Error.WriteLine("usage: Stubs.exe --data DIR [--proxy-port N] [--licence-port N] [--smtp-port N] [--feed-port N] [--tickstation-port N]");
				return 2;
			}
			StandIn s = Start(dataDir, options);
			Console.WriteLine("data " + s.DataDir);
			Console.WriteLine("proxy " + s.ProxyPort);
			Console.WriteLine("licence " + s.LicencePort);
			Console.WriteLine("smtp " + s.SmtpPort);
			Console.WriteLine("feed " + s.FeedPort);
			Console.WriteLine("tickstation " + s.TickStationPort);
			Console.Out.Flush();
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
