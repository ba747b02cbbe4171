using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using xEngine.Framework;

namespace xEngine.Connector.ClientSocket
{
    /// <summary>
    /// Transport failures reported to OnSocketError. Timeout, ConnectTimeout and SocketTimeout
    /// are one value.
    /// </summary>
    public enum eTransportError
    {
        None = 0,
        Timeout = 1,
        ConnectTimeout = Timeout,
        SocketTimeout = Timeout,
        DnsUnknown = 2,
        SslException = 3,
        ConnectFailed = 4,
        SocketError = 5
    }

    /// <summary>
    /// The events of a ClientSocket; they arrive on the socket's worker threads.
    /// </summary>
    public interface IClientSocketCallback
    {
        void OnSocketError(eTransportError error, string message);
        void OnDnsQueryComplete(ClientSocketParams socketParams);
        void OnSocketConnected(ClientSocketParams socketParams);
        void OnSocketClosed();
        void OnDataReceived(byte[] data, int length);
        void OnPacketSent(Guid packetUid);
    }

    /// <summary>
    /// Connection settings from the keys host_name, port_number, connect_try_count,
    /// connect_try_wait, connect_timeout, dns_timeout and use_tls. Times are milliseconds; a
    /// value below 100 is taken as seconds. IpAddress is the host when it is an IP address, else
    /// null until DNS has resolved it.
    /// </summary>
    public class ClientSocketParams
    {
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public int ConnectTryCount { get; set; }
        public int ConnectTryWait { get; set; }
        public int ConnectTimeout { get; set; }
        public int DnsTimeout { get; set; }
        public bool UseTls { get; set; }
        public IPAddress IpAddress { get; set; }

        public ClientSocketParams(xParamDictionary params_)
        {
            HostName = params_.ParamString("host_name", String.Empty).Trim();
            PortNumber = params_.ParamInt("port_number", "0");
            ConnectTryCount = params_.ParamInt("connect_try_count", "1");
            ConnectTryWait = Milliseconds(params_.ParamInt("connect_try_wait", "1000"));
            ConnectTimeout = Milliseconds(params_.ParamInt("connect_timeout", "1000"));
            DnsTimeout = Milliseconds(params_.ParamInt("dns_timeout", "1000"));
            UseTls = params_.ParamBool("use_tls", "false");

            IPAddress ip;
            if (IPAddress.TryParse(HostName, out ip))
                IpAddress = ip;
        }

        private static int Milliseconds(int value_)
        {
            return value_ < 100 ? value_ * 1000 : value_;
        }
    }

    /// <summary>
    /// One TCP connection (TLS when use_tls) driven through callbacks. ResolveHost and Connect run
    /// on a worker thread; a connect timeout is reported as Timeout alone (the caller may try
    /// again), every other failure as an error followed by OnSocketClosed (connect_try_wait later
    /// when the connect failed). A reader thread hands
    /// each received chunk to OnDataReceived and reports the end of the stream with OnSocketClosed.
    /// </summary>
    public class ClientSocket
    {
        private IClientSocketCallback m_callback;
        private ILogger m_log;
        private Socket m_socket;
        private Stream m_stream;
        private readonly object m_writeLock = new object();
        private volatile bool m_closing;
        private volatile bool m_dead;

        public ClientSocket(IClientSocketCallback callback_) : this(callback_, null)
        {
        }

        public ClientSocket(IClientSocketCallback callback_, ILogger log_)
        {
            m_callback = callback_;
            m_log = log_;
        }

        /// <summary>
        /// Connects at once when the host is an IP address, else resolves it first
        /// (OnDnsQueryComplete); resolveAlways_ resolves in either case.
        /// </summary>
        public void ResolveOrConnect(ClientSocketParams params_, bool resolveAlways_ = false)
        {
            if (params_.IpAddress != null && !resolveAlways_)
                Connect(params_);
            else
                ResolveHost(params_);
        }

        public void ResolveHost(ClientSocketParams params_)
        {
            ThreadPool.QueueUserWorkItem(state => resolve(params_));
        }

        public void Connect(ClientSocketParams params_)
        {
            m_closing = false;
            m_dead = false;
            ThreadPool.QueueUserWorkItem(state => connect(params_));
        }

        /// <summary>
        /// Writes a whole frame, then reports OnPacketSent; a dead connection is reported as an
        /// error and OnSocketClosed.
        /// </summary>
        public void AsyncWrite(Guid packetUid_, byte[] data_)
        {
            try
            {
                lock (m_writeLock)
                {
                    if (m_stream == null || m_dead)
                        throw new IOException("Socket is not connected");
                    m_stream.Write(data_, 0, data_.Length);
                    m_stream.Flush();
                }
            }
            catch (Exception ex)
            {
                fail(eTransportError.SocketError, ex.Message);
                return;
            }
            m_callback.OnPacketSent(packetUid_);
        }

        /// <summary>
        /// Closes the connection; raiseClosed_ reports it with OnSocketClosed.
        /// </summary>
        public void Disconnect(bool raiseClosed_)
        {
            m_closing = true;
            close();
            if (raiseClosed_)
                m_callback.OnSocketClosed();
        }

        #region Workers

        private void resolve(ClientSocketParams params_)
        {
            try
            {
                if (params_.HostName == String.Empty)
                    throw new ArgumentException("No host name given");

                var lookup = Dns.GetHostAddressesAsync(params_.HostName);
                if (!lookup.Wait(params_.DnsTimeout))
                    throw new TimeoutException("DNS query for " + params_.HostName + " timed out");

                IPAddress[] addresses = lookup.Result;
                if (addresses.Length == 0)
                    throw new ArgumentException("No address for " + params_.HostName);
                params_.IpAddress = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            }
            catch (Exception ex)
            {
                Exception inner = ex is AggregateException ? ex.InnerException : ex;
                fail(eTransportError.DnsUnknown, params_.HostName + ": " + inner.Message, params_.ConnectTryWait);
                return;
            }
            m_callback.OnDnsQueryComplete(params_);
        }

        private void connect(ClientSocketParams params_)
        {
            Socket socket = new Socket(params_.IpAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            string target = params_.IpAddress + ":" + params_.PortNumber;
            Stream stream;
            try
            {
                IAsyncResult pending = socket.BeginConnect(params_.IpAddress, params_.PortNumber, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(params_.ConnectTimeout))
                {
                    socket.Close();
                    if (m_log != null)
                        m_log.Warning("Connect to " + target + " timed out");
                    Thread.Sleep(params_.ConnectTryWait);
                    m_callback.OnSocketError(eTransportError.Timeout, "Connect to " + target + " timed out");
                    return;
                }
                socket.EndConnect(pending);
                socket.NoDelay = true;
                stream = new NetworkStream(socket, true);
            }
            catch (Exception ex)
            {
                socket.Close();
                fail(eTransportError.ConnectFailed, target + ": " + ex.Message, params_.ConnectTryWait);
                return;
            }

            if (params_.UseTls)
            {
                try
                {
                    SslStream ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsClient(params_.HostName);
                    stream = ssl;
                }
                catch (Exception ex)
                {
                    stream.Close();
                    fail(eTransportError.SslException, target + ": " + ex.Message, params_.ConnectTryWait);
                    return;
                }
            }

            lock (m_writeLock)
            {
                m_socket = socket;
                m_stream = stream;
            }
            Thread reader = new Thread(() => read(stream)) { IsBackground = true, Name = "ClientSocket " + target };
            reader.Start();
            m_callback.OnSocketConnected(params_);
        }

        private void read(Stream stream_)
        {
            byte[] buffer = new byte[65536];
            try
            {
                int n;
                while ((n = stream_.Read(buffer, 0, buffer.Length)) > 0)
                    m_callback.OnDataReceived(buffer, n);
            }
            catch (Exception ex)
            {
                if (m_log != null && !m_closing)
                    m_log.Warning("Receive failed: " + ex.Message);
            }
            m_dead = true;
            if (!m_closing)
                m_callback.OnSocketClosed();
        }

        #endregion

        /// <summary>
        /// Reports the error, then the close after closeWait_ ms: a failed connect leaves the
        /// caller connect_try_wait to take the error before the close, which may overwrite it.
        /// </summary>
        private void fail(eTransportError error_, string message_, int closeWait_ = 0)
        {
            if (m_log != null)
                m_log.Error(error_ + ": " + message_);
            m_callback.OnSocketError(error_, message_);
            Thread.Sleep(closeWait_);
            m_callback.OnSocketClosed();
        }

        private void close()
        {
            lock (m_writeLock)
            {
                try
                {
                    if (m_stream != null)
                        m_stream.Close();
                    if (m_socket != null)
                        m_socket.Close();
                }
                catch (Exception)
                {
                }
                m_stream = null;
                m_socket = null;
            }
        }
    }
}
