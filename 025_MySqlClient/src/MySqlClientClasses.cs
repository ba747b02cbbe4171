/*
 * Client side of a query server: a caller builds a parameterized request through MySqlClientProxy,
 * QueryClient stamps it with a query type and sends it through the single shared
 * QueryConnectionPool, and a pooled socket blocks until the reply arrives. Socket callbacks signal
 * AutoResetEvents that the blocking Connect and SendRequest calls wait on, and the reply reaches
 * the waiting caller through a field of the PooledSocket. The pool reads host, port and other
 * settings from an XML file into the static MySqlClientParams.xmlParamMap, and TimeWatcher reads
 * its log level from that map. Replies are unpacked with a BinaryFormatter limited by
 * ResponseBinder, and the proxy turns server errors into exceptions.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Diagnostics;
using xEngine.Framework;
using xEngine.Connector.ClientSocket;

namespace MySqlClient
{
    public class MySqlClientParams
    {
       /// <summary>
       /// Holds every setting read from the XML file, keyed by element local name. It is replaced
       /// by the QueryConnectionPool constructor before that constructor opens any socket, so each
       /// TimeWatcher created from then on sees the loaded values.
       /// </summary>
       public static xParamDictionary xmlParamMap;
    }

    /// <summary>
    /// One connection to the query server, used one request at a time: SendRequest blocks until the
    /// nested wrapper has stored a reply in m_response or the wait fails.
    /// </summary>
    public class PooledSocket
    {
        /// <summary>
        /// Turns the callback-driven ClientSocket into blocking calls. Each callback sets one
        /// AutoResetEvent, and Connect and SendRequest wait on the whole array.
        /// </summary>
        public class SocketCallbackWrapper : IClientSocketCallback
        {
            /// <summary>
            /// Each value is an index into m_events, so the order here must match that array.
            /// WaitAny reports the lowest signalled index first, which makes Timeout win over the
            /// others.
            /// </summary>
            enum eEvent
            {
                Timeout,

                Error,

                Connect,

                Disconnect,

                MessageReceived
            };

            /// <summary>
            /// Five AutoResetEvents, one per eEvent value. A successful wait resets the event it
            /// returned, so each signal is consumed once.
            /// </summary>
            AutoResetEvent[] m_events;

            /// <summary>
            /// Accumulates received bytes across OnDataReceived calls until a whole message can be
            /// parsed.
            /// </summary>
            xWireParseState m_ps = new xWireParseState();

            PooledSocket m_parent;

            ClientSocket m_sock;

            /// <summary>
            /// Text thrown by Connect and SendRequest on error or disconnect; it is set by the
            /// callbacks before they signal.
            /// </summary>
            string m_lastError;  

            /// <summary>
            /// A reply wait of 60000 ms, which the timeout message shows as 60 seconds.
            /// </summary>
            const int ResponseWaitMs = 60000;

            /// <summary>
            /// WaitOne(0) on an AutoResetEvent resets the event when it succeeds, so a given
            /// Disconnect signal reads true only once, whether here or through a WaitAny.
            /// </summary>
            public bool Disconnected { get { return m_events[(int)eEvent.Disconnect].WaitOne(0); } }

            TimeWatcher m_watcher = new TimeWatcher("Pooled Socket");

            public SocketCallbackWrapper(PooledSocket parent_)
            {
                m_parent = parent_;

                m_sock = new ClientSocket(this);

                // The array length must equal the number of eEvent values, because the enum casts
                // index into it.
                m_events = new AutoResetEvent[5] { new AutoResetEvent(false),
                                                                           new AutoResetEvent(false),
                                                                           new AutoResetEvent(false),
                                                                           new AutoResetEvent(false),
                                                                           new AutoResetEvent(false) };
            }

            /// <summary>
            /// Runs a full Connect on a fresh ClientSocket and then closes it. Any exception,
            /// including every timeout or a server error, is turned into false.
            /// </summary>
            public bool TestConnect(ClientSocketParams params_)
            {
                try
                {
                    m_sock = new ClientSocket(this);

                    Connect(params_);
                    m_sock.Disconnect(false);
                    return true;
                }
                catch (Exception)
                {

                }
                return false;
            }

            /// <summary>
            /// Starts a resolve or connect and blocks until a callback fires. Each Timeout signal
            /// uses up one try and restarts the attempt. For example, with a try count of 3 the
            /// third timeout throws. An error or disconnect throws at once with m_lastError, and
            /// Connect or MessageReceived returns.
            /// </summary>
            public void Connect(ClientSocketParams params_)
            {
                int tries = params_.ConnectTryCount;

                 while(true)
                {
                    m_sock.ResolveOrConnect(params_);

                    WaitHandle[] waitEvents = m_events;

                    eEvent evnt = (eEvent)WaitHandle.WaitAny(waitEvents);

                    switch (evnt)
                    {
                        case eEvent.Timeout:
                            {
                                if (--tries <= 0)
                                    throw new Exception("All connection attempts timed out");
                                break;
                            }
                        case eEvent.Error:
                        case eEvent.Disconnect:
                            {
                                throw new Exception(m_lastError);
                            }
                        default:
                            {
                                return;
                            }
                    }
                }
            }

            /// <summary>
            /// Writes the serialized request under a new packet Guid, then waits up to
            /// ResponseWaitMs for an event. On MessageReceived the reply is already in the parent's
            /// m_response, which PooledSocket.SendRequest then returns.
            /// </summary>
            public void SendRequest(xwmQueryServerRequest xwm_)
            {
                m_watcher.Start("Sending Request");

                m_sock.AsyncWrite(Guid.NewGuid(), xwm_.Serialize());

                eEvent evnt;

                WaitHandle[] waitEvents = m_events;

                // With a timeout, WaitAny returns WaitHandle.WaitTimeout (258) when nothing is
                // signalled. No eEvent value equals 258, so the check below tells it apart from
                // the cases in the switch.
                evnt = (eEvent)WaitHandle.WaitAny(waitEvents, ResponseWaitMs);

                if ((int)evnt == WaitHandle.WaitTimeout)
                    throw new Exception("No response from the query server within " + ResponseWaitMs / 1000 + " seconds");

                switch (evnt)
                {
                    case eEvent.Error:
                    case eEvent.Disconnect:
                    // A transport Timeout signal during a request is treated as a failure, unlike
                    // in Connect where it triggers another try.
                    case eEvent.Timeout:
                        {
                            throw new Exception(m_lastError);
                        }
                    default:
                        {
                            break;
                        }
                }                
            }

            #region ICientSocketCallback methods

            /// <summary>
            /// Timeouts only set the Timeout event and keep m_lastError; any other transport error
            /// records the message before signalling Error.
            /// </summary>
            public void OnSocketError(eTransportError error_, string message_)
            {
                if (error_ == eTransportError.Timeout)
                {
                    m_events[(int)eEvent.Timeout].Set();
                    return;
                }

                m_lastError = message_;

                m_events[(int)eEvent.Error].Set();
            }

            /// <summary>
            /// Name resolution finished, so the second step of ResolveOrConnect begins; Connect
            /// still waits for the resulting Connect, Error or Timeout event.
            /// </summary>
            public void OnDnsQueryComplete(ClientSocketParams socketParams)
            {
                m_sock.Connect(socketParams);
            }

            public void OnSocketConnected(ClientSocketParams socketParams)
            {
                m_lastError = "No error";

                m_events[(int)eEvent.Connect].Set();
            }

            public void OnSocketClosed()
            {
                m_lastError = "Socket closed by server";

                m_events[(int)eEvent.Disconnect].Set();
            }

            /// <summary>
            /// Bytes may arrive in pieces. Until TryParseHeader succeeds the method only buffers
            /// them, and a message that is not an xwmQueryServerResponse sets no event, so
            /// SendRequest keeps waiting.
            /// </summary>
            public void OnDataReceived(byte[] data_, int length_)
            {
                m_ps.AppendData(data_, length_);

                if (!m_ps.TryParseHeader())
                    return;

                m_watcher.ElapsedTime("Packet received");

                xwmQueryServerResponse xwm = xWireMessageBase.Deserialize(m_ps) as xwmQueryServerResponse;

                m_watcher.ElapsedTime("Packet Deserialized");

                if (xwm == null)
                    return;

                m_watcher.Dump("Done!");

                // The reply is stored before MessageReceived is set, so the thread woken by that
                // event reads the new value.
                m_parent.m_response = xwm;

                m_events[(int)eEvent.MessageReceived].Set();
            }

            public void OnPacketSent(Guid packetUid_)
            {
                m_watcher.ElapsedTime("Packet Sent");
            }

            #endregion
        }

        SocketCallbackWrapper m_wrapper;
        /// <summary>
        /// Written by the nested wrapper from OnDataReceived and read by SendRequest after the
        /// wait; it holds the latest reply.
        /// </summary>
        xwmQueryServerResponse m_response;

        public bool Disconnected { get { return m_wrapper.Disconnected; } }

        public PooledSocket()
        {
            m_wrapper = new SocketCallbackWrapper(this);
        }

        /// <summary>
        /// Builds socket settings from the pool's parameter dictionary and returns this instance,
        /// so construction and connection can be chained. Failures surface as the wrapper's
        /// exceptions.
        /// </summary>
        public PooledSocket Connect(xParamDictionary params_)
        {
            m_wrapper.Connect(new ClientSocketParams(params_));
            return this;
        }

        public xwmQueryServerResponse SendRequest(xwmQueryServerRequest xwm_)
        {
            m_wrapper.SendRequest(xwm_);
            return m_response;
        }
    }

    /// <summary>
    /// Unpacked reply. dataError starts as Success and sDataError as empty, so the proxy's error
    /// checks pass unless handleMessage fills them.
    /// </summary>
    public class QueryResponse
    {
        public DataTable dataTable;
        public int dataInt;
        public kvErrorCode dataError = kvErrorCode.Success;
        public string dataString;
        public bool dataReceived = false;
        public string sDataError = String.Empty;
    }

    /// <summary>
    /// Collects named parameters in ClientRequest and runs one operation at a time through its own
    /// QueryClient. Any server error text becomes an exception. No method shown here clears the
    /// parameters after a call, so ClearParameters must be called before reusing the proxy for a
    /// different statement.
    /// </summary>
    public class MySqlClientProxy : IDisposable
    {
        private QueryClient queryClient;
        public xwmQueryServerRequest ClientRequest;
        public bool dbError = false;

        #region Helpers

        public MySqlClientProxy()
        {
            queryClient = new QueryClient();
            ClientRequest = new xwmQueryServerRequest();
        }

        public void ClearParameters()
        {
            ClientRequest.Params.Clear();
        }

        /// <summary>
        /// A null value adds two entries: paramName with "_null" appended set to "true", then
        /// paramName itself. For example, a null "age" adds "age_null" = "true" and "age". Any
        /// failure is rethrown with the parameter name in its message.
        /// </summary>
        public string SetAndAdd(string paramName, Object value_, MySqlClientProxy dbSQL, eStringAfiOptions opts_ = eStringAfiOptions.None)
        {
            try
            {
                string nullParamName = null;

                if (value_ == null)
                {
                    nullParamName = paramName + "_null";
                    dbSQL.AddWithValue(nullParamName, "true", eStringAfiOptions.DelimitParams);
                    dbSQL.AddWithValue(paramName, value_, eStringAfiOptions.DelimitParams);
                    return paramName;
                }

                dbSQL.AddWithValue(paramName, value_, eStringAfiOptions.DelimitParams);
                return paramName;
            }
            catch (Exception ex)
            {
                throw new Exception("SetAndAdd Error: " + paramName + ": " + Environment.NewLine + ex.Message);
            }
        }

        public void AddWithValue(string param, Object value, eStringAfiOptions opts = eStringAfiOptions.DelimitParams)
        {
            // The value is converted to its SQL parameter text with the given options when it is
            // added, not when the request is sent. A repeated name reaches Params.Add again.
            this.ClientRequest.Params.Add(param, value.ToSqlParamString(opts));
        }

        /// <summary>
        /// Returns the integer the server sends back for an insert, or -1 when the error code is
        /// not Success. Non-empty error text throws instead.
        /// </summary>
        public int Insert(string sQuery_)
        {
            dbError = false;
            int iReturn = this.queryClient.QueryInsert(sQuery_, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("Insert Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return iReturn;
        }

        public bool Delete(string sQuery_)
        {
            return this.NonQuery(sQuery_);
        }

        /// <summary>
        /// Sends an UpdateLock request carrying the record number and id, with sInsert as the query
        /// text, and returns the table from the reply.
        /// </summary>
        public DataTable CheckOut(int lockRecNo, string lockRecId, string sInsert)
        {
            DataTable dataTable = this.queryClient.QueryCheckOut(lockRecNo, lockRecId, sInsert, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("Checkout Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return dataTable;
        }

        public DataTable ReleaseLock(int lockidx)
        {
            DataTable dataTable = this.queryClient.QueryReleaseLock(lockidx, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("Release Lock Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns true on success. A server error with text throws rather than returning false.
        /// </summary>
        public Boolean NonQuery(string sQuery_)
        {
            this.queryClient.QueryNonQuery(sQuery_, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("Non-Query Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return true;
        }

        public bool Update(string sQuery_)
        {
            return this.NonQuery(sQuery_);
        }

        public int GetScalarInt(string sQuery_)
        {
            dbError = false;
            int ScalarInt = this.queryClient.QueryScalarInt(sQuery_, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("ScalarInt Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return ScalarInt;
        }

        public string GetScalarString(string sQuery_)
        {
            dbError = false;
            string sScalarString = this.queryClient.QueryScalarString(sQuery_, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("ScalarString Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return sScalarString;
        }

        public DataTable DtQuery(string sQuery_)
        {
            DataTable dataTable = this.queryClient.QueryDT(sQuery_, ClientRequest);
            if (!String.IsNullOrEmpty(queryClient.Response.sDataError))
            {
                throw new Exception("QueryDt Error: " + Environment.NewLine + queryClient.Response.sDataError);
            }
            return dataTable;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Only drops references; the shared pool and its sockets stay open for other clients.
        /// </summary>
        public void Dispose()
        {
            queryClient = null;
            ClientRequest = null;
        }

        #endregion
    }

    /// <summary>
    /// Process-wide pool of connected PooledSockets to one query server, created lazily on first
    /// use of Shared. It reads its settings once in the constructor, and failures to connect or
    /// send are offered to the user as a retry-or-exit choice.
    /// </summary>
    public class QueryConnectionPool
    {
        #region Variables
        /// <summary>
        /// Path of the XML settings file, taken from QueryClient.Xmlpath or a default under the
        /// common application data folder.
        /// </summary>
        private string dbFile { get; set; } = String.Empty;
        /// <summary>
        /// Target pool size that ensureCapacity fills to. It is static and read on each refill, so
        /// a change applies to the next refill.
        /// </summary>
        public static int MaxConnections { get; set; } = 5;

        /// <summary>
        /// Lazy builds the pool on the first Shared access. QueryClient.InitializeClient must run
        /// before that, because the constructor reads Xmlpath only once.
        /// </summary>
        static Lazy<QueryConnectionPool> m_lazyPool = new Lazy<QueryConnectionPool>(() => { return new QueryConnectionPool(); });

        public static QueryConnectionPool Shared
        {
            get { return m_lazyPool?.Value; }
        }

        SyncList<PooledSocket> m_pool = new SyncList<PooledSocket>();

        /// <summary>
        /// Connection settings passed to each new PooledSocket. Host and port start empty and are
        /// filled from the XML file.
        /// </summary>
        xParamDictionary m_params;

        #endregion

        #region Constructor

        /// <summary>
        /// Loads the settings file, which throws if it is missing, and copies every element under
        /// each "qs" element into xmlParamMap. It then fills the pool to MaxConnections.
        /// </summary>
        private QueryConnectionPool()
        {
            m_params = new xParamDictionary
            {
                { "host_name", String.Empty },
                { "port_number", String.Empty },
                { "connect_try_count", "3" },
                { "connect_try_wait", "1000" },
                { "connect_timeout", "1000" },
                { "dns_timeout", "1000" }
            };

            // This must come before ensureCapacity below, because each new PooledSocket builds a
            // TimeWatcher that reads its log level from this map.
            MySqlClientParams.xmlParamMap = new xParamDictionary();

            if (String.IsNullOrWhiteSpace(QueryClient.Xmlpath))
            {
                dbFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xQueryClient", "xQueryClient.xml");
            }
            else
            {
                dbFile = QueryClient.Xmlpath;
            }
            var xXmlDoc = XElement.Load(dbFile);

           if (xXmlDoc != null)
            {
                // The root name is upper-cased before the comparison, so any letter case of
                // xQueryClient is accepted. Any other root leaves host and port empty.
                if (xXmlDoc.Name.ToString().ToUpper() == "XQUERYCLIENT")
                {
                    IEnumerable<XElement> QsElements = xXmlDoc.Descendants("qs");
                    // Descendants of all depths are included. A later element with the same local
                    // name overwrites an earlier one.
                    var Settings = QsElements.Descendants();
                    foreach (XElement element in Settings)
                    {
                        string Param = element.Name.LocalName;
                        string Value = element.Value;
                        MySqlClientParams.xmlParamMap[Param] = Value;
                    }
                    m_params["host_name"] = MySqlClientParams.xmlParamMap.ParamString("qsip", "");
                    // The port defaults to "10010" when qsport is absent. The host defaults to
                    // empty, which the asserts in ensureCapacity reject in debug builds.
                    m_params["port_number"] = MySqlClientParams.xmlParamMap.ParamString("qsport", "10010");
                }
            }
            ensureCapacity();
        }
        #endregion
        #region Primary Method

        /// <summary>
        /// Polls every 50 ms until the pool has a socket, then tries the request. On failure the
        /// user can choose Retry, which refills the pool and sends again; any other answer ends the
        /// process with exit code 1.
        /// </summary>
        public xwmQueryServerResponse SendRequest(xwmQueryServerRequest xwm_)
        {
            while (m_pool.Peek() == null)
                Thread.Sleep(50);

            xwmQueryServerResponse response = new xwmQueryServerResponse();

            while (true)
            {
                Exception excep;
                if (!TrySendRequest(xwm_, out response, out excep))
                {
                    using (DieOrNotDlg dlg = new DieOrNotDlg("Database Server Request Error", excep.Message))
                    {
                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Retry)
                        {
                            ensureCapacity();
                            continue;
                        }
                    }
                    System.Environment.Exit(1);
                }
                break;
            }
            return response;
        }

        /// <summary>
        /// Takes a socket with Next and sends on it. Add returns the socket to the pool only after
        /// a success on a still-connected socket, and after a success the pool is topped up. ex_
        /// and resp_ are assigned on every path because they are out parameters.
        /// </summary>
        private bool TrySendRequest(xwmQueryServerRequest xwm_, out xwmQueryServerResponse resp_, out Exception ex_)
        {
            ex_ = new Exception();
            resp_ = null;

            bool noErrors = true;
            PooledSocket socket = null;

            try
            {
                socket = m_pool.Next();
                resp_ = socket.SendRequest(xwm_);
            }
            catch (Exception ex)
            {
                ex_ = ex;
                noErrors = false;
            }
            finally
            {
                if (socket != null && noErrors && !socket.Disconnected)
                    m_pool.Add(socket);

               if (noErrors)
                    ensureCapacity();
            }
            return noErrors;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Under the pool's SyncRoot it first drops disconnected sockets, going backwards so each
        /// removal leaves the indexes still to visit unchanged. It then connects new sockets until
        /// Count reaches MaxConnections. A failed connection shows a retry-or-exit dialog, and
        /// Retry tries the same connection again.
        /// </summary>
        private void ensureCapacity()
        {
            System.Diagnostics.Debug.Assert(m_params.ParamString("host_name", String.Empty) != String.Empty);
            System.Diagnostics.Debug.Assert(m_params.ParamString("port_number", String.Empty) != String.Empty);

            lock (m_pool.SyncRoot)
            {
                for (int i = m_pool.Count - 1; i >= 0; i--)
                {
                    if (m_pool[i].Disconnected)
                        m_pool.Remove(m_pool[i]);
                }

                while (m_pool.Count < MaxConnections)
                {
                    Exception excep;
                    if (!MakeConnection(out excep))
                    {
                        using (DieOrNotDlg dlg = new DieOrNotDlg("Database Connection Error", excep.Message))
                        {
                            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Retry)
                            {
                                continue;
                            }
                        }
                        System.Environment.Exit(1);
                    }
                }
            }
        }

        /// <summary>
        /// Connects a new socket with the pool's parameters and adds it to the pool. Any connect
        /// exception is returned through ex_ together with false.
        /// </summary>
        private bool MakeConnection(out Exception ex_)
        {
            ex_ = new Exception();

            try
            {
                PooledSocket socket = new PooledSocket().Connect(m_params);
                m_pool.Add(socket);
            }
            catch (Exception ex)
            {
                ex_ = ex;
                return false;
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Runs one query type per call through the shared pool. Each call stamps the caller's request,
    /// sends it, and keeps the unpacked reply in Response for the caller to inspect afterwards.
    /// </summary>
    public class QueryClient
    {
        #region Variables

        public static string Xmlpath { get; set; } 

        TimeWatcher m_stopwatch;
        #region Properties

        private QueryConnectionPool QCP;

        public QueryResponse Response { get; private set; }

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// QCP is assigned first, so the pool's constructor has already loaded xmlParamMap when
        /// this client's TimeWatcher reads its log level.
        /// </summary>
        public QueryClient()
        {
            QCP = QueryConnectionPool.Shared;

            m_stopwatch = new TimeWatcher("queryClient");
        }

        /// <summary>
        /// Takes effect only if called before QueryConnectionPool.Shared is first used.
        /// </summary>
        public static void InitializeClient(string xmlPath)
        {
            Xmlpath = xmlPath;
        }

        #endregion

        #region Query Methods

        public DataTable QueryCheckOut(int lockRecNo, string lockRecId, string sInsert, xwmQueryServerRequest xwm_)
        {
            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest( xwm_, kvQueryType.UpdateLock, sInsert, lockRecNo, lockRecId)));
            // A non-Success reply gives an empty DataTable, while the error text stays in
            // Response.sDataError.
            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataTable : new DataTable();
        }

        public DataTable QueryReleaseLock(int LockIdx, xwmQueryServerRequest xwm_)
        {
            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest(xwm_, kvQueryType.ReleaseLock, string.Empty, LockIdx)));
            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataTable : new DataTable();
        }

        public Boolean QueryNonQuery(string sQuery_, xwmQueryServerRequest xwm_)
        {
            this.m_stopwatch.Start("Non-Query");

            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest(xwm_, kvQueryType.NonQuery, sQuery_)));

            this.m_stopwatch.Dump();
            // The Boolean is true only when the reply's error code is Success; a NonQuery reply
            // carries no data.
            return this.Response.dataError == kvErrorCode.Success; 
        }

        public DataTable QueryDT(string sQuery_, xwmQueryServerRequest xwm_)
        {
            this.m_stopwatch.Start("DTQuery");

            xwmQueryServerRequest preparedRequest = this.prepareRequest(xwm_, kvQueryType.DataReader, sQuery_);

            this.m_stopwatch.ElapsedTime("Request Prepared");
            
            xwmQueryServerResponse response = QCP.SendRequest(preparedRequest);

            this.m_stopwatch.ElapsedTime("Request Sent");

            this.Response = this.handleMessage(response);

            this.m_stopwatch.Dump("Message Response Received");

            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataTable : new DataTable();
        }

        public int QueryScalarInt(string sQuery_, xwmQueryServerRequest xwm_)
        {
            this.m_stopwatch.Start("ScalarInt");

            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest( xwm_, kvQueryType.ScalarInt, sQuery_)));

            this.m_stopwatch.Dump();
            // -1 is returned on error, so a caller that needs to tell an error apart from a real
            // -1 must check Response.dataError.
            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataInt : -1;
        }

        public string QueryScalarString(string sQuery_, xwmQueryServerRequest xwm_)
        {
            this.m_stopwatch.Start("ScalarString");
            
            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest(xwm_, kvQueryType.ScalarString, sQuery_)));
            
            this.m_stopwatch.Dump();
            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataString : String.Empty;
        }

        public int QueryInsert(string sQuery_, xwmQueryServerRequest xwm_)
        {
            this.m_stopwatch.Start("Insert");
            
            this.Response = this.handleMessage(QCP.SendRequest(this.prepareRequest(xwm_, kvQueryType.Insert, sQuery_)));

            this.m_stopwatch.Dump();
            return this.Response.dataError == kvErrorCode.Success ? this.Response.dataInt : -1;
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Builds a new QueryResponse from the reply's error code. On error, the text comes from
        /// the "ErrorMessage" parameter or, if that is empty, from a string serialized in the blob.
        /// On success the blob is read according to the reply's own QueryType, and types not listed
        /// leave the data fields at their defaults.
        /// </summary>
        private QueryResponse handleMessage(xwmQueryServerResponse xwm)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ResponseBinder();
            MemoryStream dataIn = new MemoryStream(xwm.BinaryBlob);

            this.Response = new QueryResponse
            {
                dataReceived = true,
                dataError = xwm.ErrorCode
            };

            if (this.Response.dataError != kvErrorCode.Success)
            {
                string errorMessage = xwm.Params.ParamString("ErrorMessage", string.Empty);
                if (errorMessage != string.Empty)
                    this.Response.sDataError = errorMessage;
                else
                {
                    this.Response.sDataError = (string)formatter.Deserialize(dataIn);
                }
                return this.Response;
            }

            switch (xwm.QueryType)
            {
                case kvQueryType.DataReader:
                case kvQueryType.UpdateLock:
                case kvQueryType.ReleaseLock:
                    {
                        this.Response.dataTable = (DataTable)formatter.Deserialize(dataIn);
                        break;
                    }
                case kvQueryType.Insert:
                case kvQueryType.ScalarInt:
                    {
                        this.Response.dataInt = (int)formatter.Deserialize(dataIn);
                        break;
                    }
                case kvQueryType.NonQuery:
                    {
                        break;
                    }
                case kvQueryType.ScalarString:
                    {
                        this.Response.dataString = (string)formatter.Deserialize(dataIn);
                        break;
                    }
            }


            return this.Response;
        }

        /// <summary>
        /// Binds only the types a response carries: a DataTable (its columns and rows travel as XML
        /// inside it, beside a System.Version), an int or a string; any other type is refused.
        /// </summary>
        private class ResponseBinder : SerializationBinder
        {
            /// <summary>
            /// Matching compares only the full type name; assemblyName is not consulted.
            /// </summary>
            static readonly Type[] m_allowed = { typeof(DataTable), typeof(Version), typeof(int), typeof(string) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in m_allowed)
                {
                    if (type.FullName == typeName)
                        return type;
                }
                throw new SerializationException("Type not allowed in a query response: " + typeName);
            }
        }

        /// <summary>
        /// Changes the given request in place and returns it. Each call gives it new sender,
        /// recipient and reference Guids. Lock fields are written only when lockRecNo_ is 0 or more
        /// or LockRecId_ is not blank; otherwise they keep earlier values. For example, a release
        /// with index 7 sets LockRecNo to 7 and LockRecId to null.
        /// </summary>
        private xwmQueryServerRequest prepareRequest(xwmQueryServerRequest xwm_, kvQueryType queryType_, string queryString_, int lockRecNo_ = -1, string LockRecId_ = null)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            xwm_.SendingEntityUidType = kvKey.UidIdx;
            xwm_.SendingEntityUid = Guid.NewGuid();
            xwm_.RecipientEntityUidType = kvKey.UidIdx;
            xwm_.RecipientEntityUid = Guid.NewGuid();
            xwm_.RefMessageUid = Guid.NewGuid();
            xwm_.QueryType = queryType_;
            xwm_.QueryString = queryString_;
            if ((string.IsNullOrWhiteSpace(LockRecId_)) && (lockRecNo_ < 0)) return xwm_;
            xwm_.LockRecId = LockRecId_;
            xwm_.LockRecNo = lockRecNo_;
            return xwm_;
        }

        #endregion


    }

    /// <summary>
    /// Debug-level timing log for one labelled span at a time. Start begins the span, ElapsedTime
    /// logs the running total and keeps timing, and Dump logs the total and resets.
    /// </summary>
    public class TimeWatcher : IProvideLoggerContext
    {
        public Stopwatch m_stopwatch = new Stopwatch();

        string label { get; set; }

        string caller { get; set; }

        /// <summary>
        /// Read once when the object is built, from the map filled by the pool's constructor, with
        /// "Info" as the default.
        /// </summary>
        string m_logLevel = MySqlClientParams.xmlParamMap.ParamString("loglevel", "Info");

        public Logger m_log;

        public TimeWatcher(string caller_ = "")
        {
            if (caller_ == "")
                caller = "TimerWatch";
            else
                caller = caller_;

            m_log = new Logger(this);

            m_stopwatch.Reset();
        }

        public void Initialize()
        {
            m_stopwatch.Reset();
        }

        /// <summary>
        /// Starting a Stopwatch that is already running keeps the time it has counted, so a Start
        /// with no Dump since the last one adds to the previous span under the new label.
        /// </summary>
        public void Start(string label_)
        {
            label = label_;

            m_stopwatch.Start();
        }

        public void Dump(string msg = "")
        {
            m_stopwatch.Stop();

            m_log.Debug(msg + " Elapsed Time " + label + "= " + m_stopwatch.ElapsedMilliseconds.ToString());

            m_stopwatch.Reset();
        }

        /// <summary>
        /// Logs the cumulative time since the last reset, not since the previous call. For example,
        /// calls at 40 ms and 100 ms after Start log 40 and 100.
        /// </summary>
        public void ElapsedTime(string msg)
        {
            m_stopwatch.Stop();

            m_log.Debug(msg + " Elapsed Time " + label + "= " + m_stopwatch.ElapsedMilliseconds.ToString());

            m_stopwatch.Start();
        }


        public string CallerName
        {
            get { return caller; }
        }

        public string LogDirectory
        {
            get { return "TimeWatcher"; }
        }

        /// <summary>
        /// Maps the configured text to a level with exact, case-sensitive matches; any other text,
        /// such as "info", falls back to LL.Max.
        /// </summary>
        LL IProvideLoggerContext.MaxLogLevel
        {
            get
            {
                LL logLevel = LL.Max;

                switch(m_logLevel)
                {
                    case "None":
                        {
                            logLevel = LL.None;
                            break;
                        }
                    case "Error":
                        {
                            logLevel = LL.Error;
                            break;
                        }
                    case "Warning":
                        {
                            logLevel = LL.Warning;
                            break;
                        }
                    case "Info":
                        {
                            logLevel = LL.Info;
                            break;
                        }
                    case "Debug":
                        {
                            logLevel = LL.Debug;
                            break;
                        }
                    case "Debug1":
                        {
                            logLevel = LL.Debug1;
                            break;
                        }
                    case "Debug2":
                        {
                            logLevel = LL.Debug2;
                            break;
                        }
                    case "Debug3":
                        {
                            logLevel = LL.Debug3;
                            break;
                        }
                    case "Debug4":
                        {
                            logLevel = LL.Debug4;
                            break;
                        }
                    case "Max":
                        {
                            logLevel = LL.Max;
                            break;
                        }
                }
                return logLevel;
            }
        }
    }
}
