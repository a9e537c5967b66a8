// Stands in for the vendor's licence and feedback server (RegistrationHost:RegistrationPort in
// App.config). Every message is one BinaryFormatter-serialized string: the greeting, then
// requestPassword,email | checkRegisteredUser,email,password | checkFullUser,email,password |
// sendFeedback,username,text; one string reply; then "exit". It never confirms a licence (the
// reply is never "ok" for those); feedback is answered "ok" and appended to <dataDir>/feedback.txt.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Stubs
{
	public static class LicenceServer
	{
		public const string Greeting = "torvoria daily";
		public const string Refusal = "refused";

		/// <summary>Strings need no binding; any other type in a client message is refused.</summary>
		sealed class NoTypes : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				throw new SerializationException("only strings are accepted, not " + typeName);
			}
		}

		public static void Serve(TcpClient client, StandIn standIn)
		{
			NetworkStream stream = client.GetStream();
			BinaryFormatter bf = new BinaryFormatter { Binder = new NoTypes() };
			Func<string> read = () => (string)bf.Deserialize(stream);

			string greeting = read();
			if (greeting != Greeting) { standIn.Log("licence: bad greeting " + greeting); return; }
			string command = read();
			string reply;
			switch (command)
			{
				case "requestPassword":
					standIn.Log("licence: requestPassword " + read());
					reply = Refusal;
					break;
				case "checkRegisteredUser":
				case "checkFullUser":
					standIn.Log("licence: " + command + " " + read() + " " + read());
					reply = Refusal;
					break;
				case "sendFeedback":
					string user = read();
					string text = read();
					lock (standIn)
						File.AppendAllText(standIn.FeedbackFile, "---- feedback from " + user + " at " +
							DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n" + text + "\n");
					standIn.Log("licence: sendFeedback from " + user);
					reply = "ok";
					break;
				default:
					standIn.Log("licence: unknown command " + command);
					reply = "unknown command";
					break;
			}
			bf.Serialize(stream, reply);
			try { read(); } catch (Exception) { } // "exit", or the client just hangs up
		}
	}
}
