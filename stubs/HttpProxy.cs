// Stands in for the web servers the program reaches over HTTP: it is the proxy named in
// http_proxy, and it answers itself for ichart.finance.yahoo.com, finance.yahoo.com,
// xml.island.com and freeserv.dukascopy.com (see Yahoo.cs, Island.cs, DukascopySoap.cs).
// Requests for any other host get 502, so nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
	public class HttpRequest
	{
		public string Method, Host, Path, Target;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string Body = "";

		public string Q(string name)
		{
			string v;
			return Query.TryGetValue(name, out v) ? v : null;
		}
	}

	public class HttpResponse
	{
		public int Status = 200;
		public string ContentType = "text/plain";
		public string Body = "";

		public static HttpResponse Text(int status, string contentType, string body)
		{
			return new HttpResponse { Status = status, ContentType = contentType, Body = body };
		}
	}

	public static class HttpProxy
	{
		/// <summary>
		/// Each connection gets exactly one request and then closes, where an HTTP/1.1 server keeps
		/// the connection open by default; the Connection: close and Proxy-Connection: close
		/// headers written by Write tell the client so.
		/// </summary>
		public static void Serve(TcpClient client, StandIn standIn)
		{
			NetworkStream stream = client.GetStream();
			HttpRequest request = Read(stream);
			if (request == null) return;
			HttpResponse response;
			try
			{
				response = Answer(request, standIn);
			}
			catch (Exception e)
			{
				response = HttpResponse.Text(500, "text/plain", "stand-in error: " + e.Message);
			}
			standIn.Log("http " + request.Method + " " + request.Target + " -> " + response.Status);
			Write(stream, response);
		}

		static HttpResponse Answer(HttpRequest r, StandIn standIn)
		{
			string host = r.Host.ToLowerInvariant();
			if (host == "ichart.finance.yahoo.com" && r.Path == "/table.csv")
				return Yahoo.History(r);
			if ((host == "finance.yahoo.com" || host == "download.finance.yahoo.com") && r.Path == "/d/quotes.csv")
				return Yahoo.Quotes(r);
			if (host == "xml.island.com" && r.Path == "/ws/xml/quote.xml")
				return Island.Quote(r, standIn);
			if (host == "xml.island.com" && r.Path == "/ws/xml/timeandsales.xml")
				return Island.TimeAndSales(r);
			if (host == "freeserv.dukascopy.com" && r.Path == "/jboss-net/services/Datafeed2")
				return DukascopySoap.Answer(r);
			if (host == "freeserv.dukascopy.com" || host == "xml.island.com" || host.EndsWith("yahoo.com"))
				return HttpResponse.Text(404, "text/plain", "Not found");
			return HttpResponse.Text(502, "text/plain", "The stand-in proxy does not reach " + r.Host);
		}

		static string ReadLine(Stream s)
		{
			StringBuilder b = new StringBuilder();
			int c;
			while ((c = s.ReadByte()) != -1 && c != '\n')
				if (c != '\r') b.Append((char)c);
			return c == -1 && b.Length == 0 ? null : b.ToString();
		}

		static HttpRequest Read(NetworkStream s)
		{
			string line = ReadLine(s);
			if (string.IsNullOrEmpty(line)) return null;
			string[] parts = line.Split(' ');
			// A request line without a target gets no response at all, and the connection just
			// closes, where an HTTP server would answer 400.
			if (parts.Length < 2) return null;
			HttpRequest r = new HttpRequest { Method = parts[0], Target = parts[1] };
			while (!string.IsNullOrEmpty(line = ReadLine(s)))
			{
				int colon = line.IndexOf(':');
				if (colon > 0) r.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}

			// Proxy requests carry an absolute URL; plain requests a path and a Host header.
			string target = r.Target;
			string host;
			r.Headers.TryGetValue("Host", out host);
			// A CONNECT request is not tunnelled as a real proxy would do: its host:port target is
			// taken as a path, so it ends in a 404 or 502.
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				target = target.Substring(7);
				int slash = target.IndexOf('/');
				host = slash < 0 ? target : target.Substring(0, slash);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			host = host ?? "";
			if (host.Contains(":")) host = host.Substring(0, host.IndexOf(':'));
			r.Host = host;
			int q = target.IndexOf('?');
			r.Path = q < 0 ? target : target.Substring(0, q);
			if (q >= 0)
			{
				foreach (string pair in target.Substring(q + 1).Split('&'))
				{
					int eq = pair.IndexOf('=');
					string key = eq < 0 ? pair : pair.Substring(0, eq);
					string value = eq < 0 ? "" : pair.Substring(eq + 1);
					r.Query[Decode(key)] = Decode(value);
				}
			}

			string expect;
			if (r.Headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant().Contains("100-continue"))
			{
				byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				s.Write(cont, 0, cont.Length);
			}
			MemoryStream body = new MemoryStream();
			string length, encoding;
			if (r.Headers.TryGetValue("Transfer-Encoding", out encoding) && encoding.ToLowerInvariant().Contains("chunked"))
			{
				int size;
				while ((size = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0)
				{
					Copy(s, body, size);
					ReadLine(s);
				}
				while (!string.IsNullOrEmpty(ReadLine(s))) { }
			}
			else if (r.Headers.TryGetValue("Content-Length", out length))
			{
				Copy(s, body, int.Parse(length));
			}
			r.Body = Encoding.UTF8.GetString(body.ToArray());
			return r;
		}

		static void Copy(Stream from, Stream to, int count)
		{
			byte[] buffer = new byte[8192];
			while (count > 0)
			{
				int n = from.Read(buffer, 0, Math.Min(count, buffer.Length));
				if (n <= 0) throw new EndOfStreamException();
				to.Write(buffer, 0, n);
				count -= n;
			}
		}

		/// <summary>Query decoding: %XX escapes, and '+' stands for a space.</summary>
		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		static void Write(NetworkStream s, HttpResponse response)
		{
			byte[] body = Encoding.UTF8.GetBytes(response.Body);
			// Status codes other than 200, 404 and 500 carry the reason phrase "Error", so a 502
			// goes out as "502 Error" rather than HTTP's "Bad Gateway"; clients act on the number.
			string reason = response.Status == 200 ? "OK" : response.Status == 404 ? "Not Found" :
				response.Status == 500 ? "Internal Server Error" : "Error";
			string head = "HTTP/1.1 " + response.Status + " " + reason + "\r\n" +
				"Content-Type: " + response.ContentType + "\r\n" +
				"Content-Length: " + body.Length + "\r\n" +
				"Connection: close\r\nProxy-Connection: close\r\n\r\n";
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			s.Write(headBytes, 0, headBytes.Length);
			s.Write(body, 0, body.Length);
			s.Flush();
		}
	}
}
