/*
 * SOAP RPC client for the remote datafeed service, plus the Candle and Stock types its replies are
 * read into. Each operation has a blocking method and a Begin/End pair; all of them pass the
 * arguments as an object array in the service's parameter order and take the return value from the
 * first element of the results. The SoapInclude attributes register Candle and Stock with the
 * serializer so that arrays of them can be read from replies. Forex drives this client through
 * getStocks, getLastAll and getLast.
 */
namespace Markets.com.dukascopy.freeserv {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Datafeed2SoapBinding", Namespace="urn:datafeed.dukascopy.com")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Candle))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Stock))]
    public class DatafeedWS2Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public DatafeedWS2Service() {
            // Every call goes to this endpoint; callers may set Url again before invoking to use
            // another.
            this.Url = "http://freeserv.dukascopy.com/jboss-net/services/Datafeed2";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLastReturn")]
        public Candle[] getLast(int stockId, int periodType, int amount) {
            // Invoke blocks until the reply arrives and throws on a SOAP fault or transport error;
            // the argument order must match the remote operation's parameters.
            object[] results = this.Invoke("getLast", new object[] {
                        stockId,
                        periodType,
                        amount});
            // results[0] is the return value; the cast throws if the reply holds another type.
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetLast(int stockId, int periodType, int amount, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking; the returned IAsyncResult must be passed
            // to EndgetLast to get the candles.
            return this.BeginInvoke("getLast", new object[] {
                        stockId,
                        periodType,
                        amount}, callback, asyncState);
        }
        
        /// <remarks/>
        public Candle[] EndgetLast(System.IAsyncResult asyncResult) {
            // EndInvoke waits for completion if needed and rethrows any error from the call.
            object[] results = this.EndInvoke(asyncResult);
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("getHistoryReturn")]
        public Candle[] getHistory(int stockId, int periodType, long startTime, long endTime) {
            // startTime and endTime are sent as 64-bit values, the same type as Candle.time.
            object[] results = this.Invoke("getHistory", new object[] {
                        stockId,
                        periodType,
                        startTime,
                        endTime});
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetHistory(int stockId, int periodType, long startTime, long endTime, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of getHistory; finish it with EndgetHistory.
            return this.BeginInvoke("getHistory", new object[] {
                        stockId,
                        periodType,
                        startTime,
                        endTime}, callback, asyncState);
        }
        
        /// <remarks/>
        public Candle[] EndgetHistory(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLastAllReturn")]
        public Candle[] getLastAll(int periodType) {
            // Forex calls this with 0 and then filters the returned candles by stockId.
            object[] results = this.Invoke("getLastAll", new object[] {
                        periodType});
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetLastAll(int periodType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLastAll", new object[] {
                        periodType}, callback, asyncState);
        }
        
        /// <remarks/>
        public Candle[] EndgetLastAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Candle[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("getStocksReturn")]
        public Stock[] getStocks() {
            // Takes no arguments, so an empty array is sent.
            object[] results = this.Invoke("getStocks", new object[0]);
            return ((Stock[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetStocks(System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of getStocks; finish it with EndgetStocks.
            return this.BeginInvoke("getStocks", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public Stock[] EndgetStocks(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Stock[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        public void test(int stock) {
            // No return value is read; only an exception signals failure.
            this.Invoke("test", new object[] {
                        stock});
        }
        
        /// <remarks/>
        public System.IAsyncResult Begintest(int stock, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("test", new object[] {
                        stock}, callback, asyncState);
        }
        
        /// <remarks/>
        public void Endtest(System.IAsyncResult asyncResult) {
            // Completes the call and surfaces any error it raised.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("pingReturn")]
        public int ping(int value) {
            object[] results = this.Invoke("ping", new object[] {
                        value});
            // The first result is unboxed to int, which throws if it is missing or of another
            // type.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginping(int value, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ping", new object[] {
                        value}, callback, asyncState);
        }
        
        /// <remarks/>
        public int Endping(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:datafeed.dukascopy.com", ResponseNamespace="urn:datafeed.dukascopy.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLastTimeReturn")]
        public long getLastTime(int type) {
            object[] results = this.Invoke("getLastTime", new object[] {
                        type});
            // The first result is unboxed to long, with the same failure on a missing value.
            return ((long)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetLastTime(int type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLastTime", new object[] {
                        type}, callback, asyncState);
        }
        
        /// <remarks/>
        public long EndgetLastTime(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((long)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.SoapTypeAttribute("Candle", "urn:datafeed.dukascopy.com")]
    public class Candle {
        
        /// <remarks/>
        public double closePrice;
        /// <summary>
        /// Forex maps maxPrice to High, minPrice to Low and openPrice to Open, narrowing each to
        /// float for Bar.
        /// </summary>
        public double maxPrice;
        public double minPrice;
        public double openPrice;
        /// <summary>
        /// GetLast matches this against the requested ids to place each candle.
        /// </summary>
        public int stockId;
        /// <summary>
        /// Forex passes this value to ConvertFromUnixTime.
        /// </summary>
        public long time;
        /// <summary>
        /// Copied unchanged into Bar and ForexCandle volumes.
        /// </summary>
        public long volume;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.SoapTypeAttribute("Stock", "urn:datafeed.dukascopy.com")]
    public class Stock {
        
        /// <remarks/>
        public string description;
        /// <summary>
        /// name and stockId become the keys and values of the table Forex.GetList returns.
        /// </summary>
        public string name;
        public double pips;
        public int stockId;
        public string type;
    }
}
