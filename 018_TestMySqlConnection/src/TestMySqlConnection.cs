/*
 * Checks whether a socket connection can be made from a parameter dictionary, and blocks the
 * caller until the outcome is known. TestConnection starts a resolve-or-connect on a ClientSocket
 * that calls back into this object. It then polls a shared, lock-guarded state every 5 ms for as
 * long as that state reads Connecting. The socket callbacks move the state on: a finished DNS
 * query starts the actual connect, a connection or a close records the result, and timeout, DNS
 * and SSL errors record a failure state. The result goes back through the return value, and any
 * error name and message go into m_response.
 */
using System;
using System.Threading;
using xEngine.Framework;
using xEngine.Connector.ClientSocket;

namespace TestMySqlConnection
{
    public class TestMySqlConnection : IClientSocketCallback
    {
        private ClientSocket m_socket;
        /// <summary>
        /// Shared by the polling caller and the socket callbacks; every state read and write goes
        /// through its lock.
        /// </summary>
        private DSSocketState m_dsSocketState = new DSSocketState();

        /// <summary>
        /// Replaced at the start of each TestConnection, so after a success it keeps its empty
        /// strings.
        /// </summary>
        public TestConnectResponse m_response = new TestConnectResponse();

        public TestMySqlConnection()
        {
        }

        public bool TestConnection(xParamDictionary paramDic_)
        {
            m_response = new TestConnectResponse();
            m_socket = new ClientSocket(this);
            // Set to Connecting before the connect starts, so the wait loop does not exit at once
            // on a state left over from an earlier call.
            m_dsSocketState.SetState(socketState.Connecting);
            m_socket.ResolveOrConnect(new ClientSocketParams(paramDic_),false);
            // Exits only once a callback moves the state off Connecting. OnDnsQueryComplete sets
            // Connecting again, so the wait covers both the resolve and the connect.
            while (m_dsSocketState.GetState() == socketState.Connecting)
            {
                Thread.Sleep(5);
            }

            switch(m_dsSocketState.GetState())
            {
                case socketState.Connected:
                    // The socket is opened only as a test, so it is closed before success is
                    // reported.
                    m_socket.Disconnect(false);
                    return true;
                default:
                    // Every end state other than Connected, Closed included, counts as a failure
                    // and copies the recorded error name and message.
                    m_response.error = m_dsSocketState.Error;
                    m_response.message = m_dsSocketState.Error_Message;
                    return false;
            }
        }
        

        #region IClientSocketCallback impl

        public void OnSocketError(eTransportError error, String message)
        {
            // Only these three errors change the state; any other error only records its name and
            // message.
            switch (error)
            {
                case eTransportError.SocketTimeout:
                    m_dsSocketState.SetState(socketState.Timeout);
                    break;
                case eTransportError.DnsUnknown:
                    m_dsSocketState.SetState(socketState.DnsError);
                    break;
                case eTransportError.SslException:
                    m_dsSocketState.SetState(socketState.SslException);
                    break;
            }
            m_dsSocketState.SetError(error);
            m_dsSocketState.Error_Message = message;
        }
        public void OnDnsQueryComplete(ClientSocketParams socketParams)
        {
            m_dsSocketState.SetState(socketState.Connecting);
            m_socket.Connect(socketParams);
        }
        public void OnSocketConnected(ClientSocketParams socketParams)
        {
            m_dsSocketState.SetState(socketState.Connected);
        }
        public void OnSocketClosed()
        {
            m_dsSocketState.SetState(socketState.Closed);
        }
        public void OnPacketSent(Guid packetUid)
        {
        }
        public void OnDataReceived(byte[] data, int length)
        {
        }

        #endregion IClientSocketCallback impl

        public enum socketState
        {
            None,
            Connecting,
            Connected,
            Closed,
            Error,
            LoggedIn,
            NoDataServerFound,
            Timeout,
            DnsError,
            SslException
        }

        private class DSSocketState
        {
            public object SyncRoot
            {
                get
                {
                    return m_SyncRoot;
                }
            }

            private socketState State
            {
                get
                {
                    return thisState_;
                }
                set
                {
                    thisState_ = value;
                }
            }

            public string Error
            {
                get
                {
                    // Reads as an empty string when no error has been set, so it is never null.
                    return error_ ?? string.Empty;
                }
                set
                {
                    error_ = value;
                }
            }
            public void SetError(eTransportError err)
            {
                Error = err.ToString();
            }

            public string Error_Message
            {
                get
                {
                    return error_message_;
                }
                set
                {
                    error_message_ = value;
                }
            }



            public void SetState(socketState state)
            {
                lock (SyncRoot)
                {
                    State = state;
                }
            }
            public socketState GetState()
            {
                lock (SyncRoot)
                {
                    return State;
                }
            }


            private object m_SyncRoot = new object();


            private socketState thisState_;
            private string error_;
            private string error_message_;
        }

        public class TestConnectResponse
        {
            public string error { get; set; } = string.Empty;
            public string message { get; set; } = string.Empty;
        }
    }
}
