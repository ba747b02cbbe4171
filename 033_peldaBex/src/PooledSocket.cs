/*
 * Wraps an asynchronous, callback-driven client socket in blocking calls that connect, send one
 * query and wait for its reply. The nested wrapper receives the socket callbacks, records the last
 * error message and sets one of five auto-reset events. Connect and SendRequest block on those
 * events with WaitAny and turn error, timeout or disconnect signals into exceptions. A parsed
 * response is stored in the outer object's field, which SendRequest returns after its wait, so
 * Connect has to run before SendRequest.
 */
using System.Net.Sockets;
using System;
using System.Threading;
using xEngine.Framework;
using xEngine.Connector.ClientSocket;

namespace peldaBex
{
    public class PooledSocket
    {
        private SocketCallbackWrapper m_wrapper;
        private xwmQueryServerResponse m_response;

        public bool Disconnected { get { return m_wrapper.Disconnected; } }

        public PooledSocket()
        {
            m_wrapper = new SocketCallbackWrapper( this );
        }

        public PooledSocket Connect( xParamDictionary params_ )
        {
            m_wrapper.Connect( new ClientSocketParams( params_ ) );
            return this;
        }

        /// <summary>
        /// Blocks until the wrapper's wait ends, then returns the response field that
        /// OnDataReceived filled.
        /// </summary>
        public xwmQueryServerResponse SendRequest( xwmQueryServerRequest xwm_ )
        {
            m_wrapper.SendRequest( xwm_ );
            return m_response;
        }

        private class SocketCallbackWrapper : IClientSocketCallback
        {
            enum eEvent
            {
                Timeout            = 0,
                Error              = 1,
                Connect            = 2,
                Disconnect         = 3,
                MessageReceived    = 4
            }
            /// <summary>
            /// Indexed by eEvent values: slot 0 timeout, 1 error, 2 connect, 3 disconnect, 4
            /// message received; WaitAny returns the lowest signalled index, so a timeout or error
            /// outranks a message received at the same time.
            /// </summary>
            AutoResetEvent[]       m_events;
            xWireParseState        m_ps            = new xWireParseState();
            PooledSocket           m_parent;
            ClientSocket           m_sock;
            TimeWatcher            m_watcher       = new TimeWatcher( "Pooled Socket" );
            string                 m_lastError;
            const int              ResponseWaitMs  = 60000;

            /// <summary>
            /// WaitOne(0) tests the disconnect event without blocking; as it is an auto-reset
            /// event, a true result also resets it.
            /// </summary>
            public bool Disconnected { get { return m_events[3].WaitOne( 0 ); } }

            public SocketCallbackWrapper( PooledSocket parent_ )
            {
                m_parent = parent_;
                m_sock = new ClientSocket( this );

                m_events = new AutoResetEvent[]
                {
                    new AutoResetEvent( false ),
                    new AutoResetEvent( false ),
                    new AutoResetEvent( false ),
                    new AutoResetEvent( false ),
                    new AutoResetEvent( false )
                };
            }

            public void Connect( ClientSocketParams params_ )
            {
                // Each connect timeout uses one attempt: with ConnectTryCount 3, the first two
                // timeouts retry ResolveOrConnect and the third throws.
                int count = params_.ConnectTryCount;
                while ( true )
                {
                    m_sock.ResolveOrConnect( params_, false );

                    // Waits with no time limit; the callbacks below decide which event ends the
                    // wait.
                    eEvent res = (eEvent)WaitHandle.WaitAny( m_events );
                    switch ( res )
                    {
                        case eEvent.Connect: return;
                        case eEvent.Timeout: if ( --count <= 0 ) throw new Exception( "All connection attempts timed out" ); break;
                        case eEvent.Error:
                        case eEvent.Disconnect: throw new Exception( m_lastError );
                        // A received message during connect ends the wait the same way Connect
                        // does.
                        default: return;
                    }
                }
            }

            public void SendRequest( xwmQueryServerRequest xwm_ )
            {
                m_watcher.Start( "Sending Request" );

                m_sock.AsyncWrite( Guid.NewGuid(),
                    xwm_.Serialize() );

                // Waits at most 60000 ms; if no event fires, WaitAny returns
                // WaitHandle.WaitTimeout, reported in the message as 60 seconds.
                eEvent res = (eEvent)WaitHandle.WaitAny( m_events, ResponseWaitMs );
                if ( (int)res == WaitHandle.WaitTimeout )
                {
                    throw new Exception( "No response from the query server within " + ResponseWaitMs / 1000 + " seconds" );
                }
                if ( res == eEvent.Error || res == eEvent.Timeout || res == eEvent.Disconnect )
                {
                    throw new Exception( m_lastError );
                }
            }

            #region SocketCallbackWrapper: IClientSocketCallback
            /// <summary>
            /// Connect timeouts are kept apart from other errors so Connect can retry them instead
            /// of failing at once.
            /// </summary>
            public void OnSocketError( eTransportError error_, string message_ )
            {
                if ( error_ == eTransportError.ConnectTimeout )
                {
                    // Timeouts are generated when:
                    // 1) wrong host address. We need to wait until timeout period
                    // 2) DNS hostname is not resolved (internet connectivity issue). We need to wait until timeout period
                    m_events[0].Set();
                }
                else
                {
                    m_lastError = message_;
                    m_events[1].Set();
                }
            }

            /// <summary>
            /// Once the name is resolved, the connection starts from this callback; Connect sees
            /// the outcome through the connect or error event.
            /// </summary>
            public void OnDnsQueryComplete( ClientSocketParams socketParams )
            {
                m_sock.Connect( socketParams );
            }
            public void OnSocketConnected( ClientSocketParams socketParams )
            {
                m_lastError = "No error";
                m_events[2].Set();
            }

            //
            // called whenever a socket gets closed; this can happen
            // via error or via clean shutdown
            //
            public void OnSocketClosed()
            {
                m_lastError = "Socket closed by server";
                m_events[3].Set();
            }

            public void OnDataReceived( byte[] data_, int length_ )
            {
                m_ps.AppendData( data_, length_ );
                // Received bytes pile up in the parse state, and nothing is signalled until
                // TryParseHeader succeeds.
                if ( !m_ps.TryParseHeader() )
                {
                    return;
                }

                m_watcher.ElapsedTime( "Packet received" );
                xwmQueryServerResponse xw = xWireMessageBase.Deserialize( m_ps ) as xwmQueryServerResponse;
                m_watcher.ElapsedTime( "Packet Deserialized" );
                // Messages of other types are dropped without signalling, so the sender keeps
                // waiting until ResponseWaitMs runs out.
                if ( xw == null )
                {
                    return;
                }

                m_watcher.Dump( "Done!" );
                // The response is stored before the event is set, so SendRequest can read it as
                // soon as WaitAny returns.
                m_parent.m_response = xw;

                m_events[4].Set();
            }

            //
            // called when ANY packet has been sent
            //
            
            public void OnPacketSent( Guid packetUid_ )
            {
                m_watcher.ElapsedTime( "Packet Sent" );
            }
            #endregion
        }
        
    }
}
