// Stands in for the tickStation server on localhost:11000 (RequestRecent.cs). BinaryFormatter
// messages: "Connect tickStation" -> "Connected tickStation", then a Markets.RecentRequestList ->
// a Markets.RecentResponseList with one RecentResponse per request, in order: Success with the
// symbol's raw Markets.Day for that date, NotYetAvailable for a date after the last trading day,
// Failure for an unknown symbol or a day without trading.
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Markets;

namespace Stubs
{
	public static class TickStation
	{
		/// <summary>Only the types a request list is made of may be read from a client.</summary>
		sealed class RequestTypes : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type[] allowed = { typeof(RecentRequestList), typeof(RecentRequest), typeof(ArrayList), typeof(DateTime) };
				foreach (Type t in allowed)
					if (t.FullName == typeName) return t;
				throw new SerializationException("unexpected type " + typeName);
			}
		}

		public static void Serve(TcpClient client, StandIn standIn)
		{
			NetworkStream stream = client.GetStream();
			BinaryFormatter bf = new BinaryFormatter { Binder = new RequestTypes() };
			if ((bf.Deserialize(stream) as string) != "Connect tickStation") return;
			bf.Serialize(stream, "Connected tickStation");
			RecentRequestList requests = (RecentRequestList)bf.Deserialize(stream);
			RecentResponseList responses = Answer(requests);
			standIn.Log("tickStation: " + requests.Requests.Count + " requests");
			bf.Serialize(stream, responses);
		}

		public static RecentResponseList Answer(RecentRequestList requests)
		{
			RecentResponseList list = new RecentResponseList();
			foreach (RecentRequest request in requests.Requests)
			{
				RecentResponse response = new RecentResponse();
				StoreDay d = Store.Day(request.Symbol, request.Date);
				if (d != null)
				{
					response.ResponseStatus = RecentResponse.Status.Success;
					response.Day = new Day
					{
						Date = d.Date, Open = (float)d.Open, High = (float)d.High, Low = (float)d.Low, Close = (float)d.Close,
						Volume = d.Volume, AdjustedClose = (float)d.AdjClose, Dividend = (float)d.Dividend,
					};
				}
				else if (Store.IsListed(request.Symbol) && request.Date.Date > Store.LastTradingDay)
					response.ResponseStatus = RecentResponse.Status.NotYetAvailable;
				else
					response.ResponseStatus = RecentResponse.Status.Failure;
				list.Responses.Add(response);
			}
			return list;
		}
	}
}
