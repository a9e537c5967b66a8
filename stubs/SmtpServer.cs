// Stands in for the SMTP relay named in the program's SmtpServer setting. Accepts HELO/EHLO,
// MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT and saves every message, raw (headers, body and MIME
// attachments as sent), to <dataDir>/mail/NNNN.eml.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public static class SmtpServer
	{
		public static void Serve(TcpClient client, StandIn standIn)
		{
			NetworkStream stream = client.GetStream();
			StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1"));
			Action<string> reply = text =>
			{
				byte[] bytes = Encoding.ASCII.GetBytes(text + "\r\n");
				stream.Write(bytes, 0, bytes.Length);
			};

			reply("220 localhost SMTP stand-in ready");
			string from = null;
			int recipients = 0;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				standIn.Log("smtp: " + line);
				// Commands are recognized by their first four characters alone, so a line such as
				// "HELOX" is taken as HELO, where an SMTP server would answer 500 for an
				// unrecognized command.
				string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
				if (verb == "HELO")
					reply("250 localhost");
				else if (verb == "EHLO")
				{
					reply("250-localhost");
					reply("250 8BITMIME");
				}
				else if (line.ToUpperInvariant().StartsWith("MAIL FROM:"))
				{
					from = line.Substring(10).Trim();
					recipients = 0;
					reply("250 OK");
				}
				else if (line.ToUpperInvariant().StartsWith("RCPT TO:"))
				{
					if (from == null) { reply("503 MAIL first"); continue; }
					recipients++;
					reply("250 OK");
				}
				else if (verb == "DATA")
				{
					if (from == null || recipients == 0) { reply("503 need MAIL and RCPT first"); continue; }
					reply("354 End data with <CR><LF>.<CR><LF>");
					StringBuilder message = new StringBuilder();
					while ((line = reader.ReadLine()) != null && line != ".")
						message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
					if (line == null) break;
					string file = Save(standIn, message.ToString());
					standIn.Log("smtp: message from " + from + " saved as " + file);
					reply("250 OK saved");
					from = null;
				}
				else if (verb == "RSET")
				{
					from = null;
					reply("250 OK");
				}
				else if (verb == "NOOP")
					reply("250 OK");
				else if (verb == "QUIT")
				{
					reply("221 Bye");
					break;
				}
				else
					reply("502 Command not implemented");
			}
		}

		static int s_counter;

		static string Save(StandIn standIn, string message)
		{
			Directory.CreateDirectory(standIn.MailDir);
			string path;
			do
				path = Path.Combine(standIn.MailDir, Interlocked.Increment(ref s_counter).ToString("0000") + ".eml");
			while (File.Exists(path));
			File.WriteAllText(path, message, Encoding.GetEncoding("ISO-8859-1"));
			return path;
		}
	}
}
