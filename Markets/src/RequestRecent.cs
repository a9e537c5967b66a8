/*
 * Fetches recent data over TCP from a server on the local machine, all within the constructor. It
 * sends a greeting string and expects a fixed reply, then sends the request list and reads back a
 * response list, all with BinaryFormatter. Any failure is shown in a dialog and leaves Response
 * null. The connection is closed in every case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Markets
{
	public class RequestRecent
	{
		public RequestRecent(RecentRequestList request)
		{
			TcpClient client = new TcpClient();
			try
			{
				// The server must listen on port 11000 at the first address that localhost
				// resolves to.
				IPAddress address = Dns.Resolve("localhost").AddressList[0];
				client.Connect(address, 11000);
				NetworkStream stream = client.GetStream(); 
				BinaryFormatter formatter = new BinaryFormatter();
				// The binder limits what the server's reply may create to the types ResponseTypes
				// allows.
				formatter.Binder = new ResponseTypes();

				if (stream.CanWrite && stream.CanRead)
				{
					formatter.Serialize(stream, "Connect tickStation");
					string message = (string) formatter.Deserialize(stream);
					// The exact reply string confirms the protocol before the request is sent.
					if (message == "Connected tickStation")
					{
						formatter.Serialize(stream, request);
						m_response = (RecentResponseList) formatter.Deserialize(stream);
					}
					else
					{
						MessageBox.Show("Bad communication protocol!");
					}
				}
				else if (!stream.CanRead)
				{
					Console.WriteLine("You can not write data to this stream");
					client.Close();
				}
				// Check if you can Write to it.
				else if (!stream.CanWrite)
				{
					Console.WriteLine("You can not read data from this stream");
					client.Close();
				}

			}
			catch (Exception e)
			{
				MessageBox.Show("exception: " + e.ToString());
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// Only the types a response list is made of may be read from the server.
		/// </summary>
		private class ResponseTypes : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Types are matched by full name only; the assembly name is not checked.
				Type[] allowed = { typeof(RecentResponseList), typeof(RecentResponse), typeof(RecentResponse.Status), typeof(Day), typeof(ArrayList), typeof(DateTime) };
				foreach (Type type in allowed)
				{
					if (type.FullName == typeName)
					{
						return type;
					}
				}
				throw new SerializationException("Unexpected type " + typeName);
			}
		}

		public RecentResponseList Response
		{
			get { return m_response; }
		}

		private RecentResponseList m_response;
	}
}
