// Stands in for the Dukascopy SOAP web service freeserv.dukascopy.com/jboss-net/services/Datafeed2
// (RPC/encoded, namespace urn:datafeed.dukascopy.com): getStocks(), getLastAll(periodType) and
// getLast(stockId, periodType, amount). Reached through the proxy in HttpProxy.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace Stubs
{
	public static class DukascopySoap
	{
		const string Ns = "urn:datafeed.dukascopy.com";
		const string SoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static HttpResponse Answer(HttpRequest r)
		{
			if (r.Method != "POST")
				return HttpResponse.Text(404, "text/plain", "Not found");
			XmlElement call;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(r.Body);
				XmlElement body = (XmlElement)doc.GetElementsByTagName("Body", SoapEnv)[0];
				call = FirstElement(body);
			}
			catch (Exception)
			{
				return Fault("Client", "request is not a SOAP envelope");
			}

			try
			{
				switch (call.LocalName)
				{
					case "getStocks":
						return Reply("getStocks", StocksArray());
					case "getLastAll":
					{
						int periodType = Int(call, "periodType");
						List<StoreCandle> candles = new List<StoreCandle>();
						foreach (StorePair p in Store.Pairs)
							candles.AddRange(Store.LastCandles(p, periodType, 1, DateTime.UtcNow));
						return Reply("getLastAll", CandleArray("getLastAllReturn", candles));
					}
					case "getLast":
					{
						StorePair p = Store.Pair(Int(call, "stockId"));
						if (p == null) return Fault("Server", "unknown stockId " + Int(call, "stockId"));
						int amount = Int(call, "amount");
						return Reply("getLast", CandleArray("getLastReturn", Store.LastCandles(p, Int(call, "periodType"), amount, DateTime.UtcNow)));
					}
					default:
						return Fault("Client", "the stand-in does not provide " + call.LocalName);
				}
			}
			catch (ArgumentException e)
			{
				// A missing parameter or an unknown periodType is answered with a Server fault,
				// though SOAP 1.1 puts errors caused by the content of the request under the
				// Client fault code.
				return Fault("Server", e.Message);
			}
		}

		static XmlElement FirstElement(XmlNode parent)
		{
			foreach (XmlNode n in parent.ChildNodes)
				if (n is XmlElement) return (XmlElement)n;
			return null;
		}

		static int Int(XmlElement call, string name)
		{
			foreach (XmlNode n in call.ChildNodes)
				if (n is XmlElement && n.LocalName == name)
					return int.Parse(n.InnerText.Trim(), Inv);
			throw new ArgumentException("missing parameter " + name);
		}

		static string StocksArray()
		{
			StringBuilder x = new StringBuilder();
			x.Append("<getStocksReturn xsi:type=\"soapenc:Array\" soapenc:arrayType=\"ns1:Stock[" + Store.Pairs.Length + "]\">");
			foreach (StorePair p in Store.Pairs)
				x.Append("<item xsi:type=\"ns1:Stock\">" +
					"<description xsi:type=\"xsd:string\">" + SecurityElement.Escape(p.Description) + "</description>" +
					"<name xsi:type=\"xsd:string\">" + SecurityElement.Escape(p.Name) + "</name>" +
					"<pips xsi:type=\"xsd:double\">" + p.Pips.ToString("R", Inv) + "</pips>" +
					"<stockId xsi:type=\"xsd:int\">" + p.StockId + "</stockId>" +
					"<type xsi:type=\"xsd:string\">FOREX</type></item>");
			x.Append("</getStocksReturn>");
			return x.ToString();
		}

		static string CandleArray(string element, List<StoreCandle> candles)
		{
			StringBuilder x = new StringBuilder();
			x.Append("<" + element + " xsi:type=\"soapenc:Array\" soapenc:arrayType=\"ns1:Candle[" + candles.Count + "]\">");
			foreach (StoreCandle c in candles)
				x.Append("<item xsi:type=\"ns1:Candle\">" +
					"<closePrice xsi:type=\"xsd:double\">" + c.Close.ToString("R", Inv) + "</closePrice>" +
					"<maxPrice xsi:type=\"xsd:double\">" + c.High.ToString("R", Inv) + "</maxPrice>" +
					"<minPrice xsi:type=\"xsd:double\">" + c.Low.ToString("R", Inv) + "</minPrice>" +
					"<openPrice xsi:type=\"xsd:double\">" + c.Open.ToString("R", Inv) + "</openPrice>" +
					"<stockId xsi:type=\"xsd:int\">" + c.StockId + "</stockId>" +
					"<time xsi:type=\"xsd:long\">" + c.Time + "</time>" +
					"<volume xsi:type=\"xsd:long\">" + c.Volume + "</volume></item>");
			x.Append("</" + element + ">");
			return x.ToString();
		}

		/// <summary>Wraps the return value's XML in the method's response envelope.</summary>
		static HttpResponse Reply(string method, string returnValue)
		{
			string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soapenv:Envelope xmlns:soapenv=\"" + SoapEnv + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
				"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
				"<soapenv:Body><ns1:" + method + "Response soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" " +
				"xmlns:ns1=\"" + Ns + "\">" + returnValue + "</ns1:" + method + "Response></soapenv:Body></soapenv:Envelope>";
			return HttpResponse.Text(200, "text/xml; charset=utf-8", xml);
		}

		static HttpResponse Fault(string code, string message)
		{
			string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soapenv:Envelope xmlns:soapenv=\"" + SoapEnv + "\"><soapenv:Body><soapenv:Fault>" +
				"<faultcode>soapenv:" + code + "</faultcode><faultstring>" + SecurityElement.Escape(message) +
				"</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>";
			return HttpResponse.Text(500, "text/xml; charset=utf-8", xml);
		}
	}
}
