/*
 * Keeps the process-wide registry of connected clients, together with the message queues and the
 * server socket connector it shares. xClientDS is static: Open registers an xClientInfo keyed by a
 * resource guid, and the lookups find entries by engine guid or by resource guid. Close and
 * Disconnect stop the entry's heartbeat timer before removing it or dropping its socket
 * connection. All access to xClientList in this file goes through the SyncRoot lock. Each
 * xClientInfo runs a one-shot timer that marks it and its devices offline when it expires, and
 * xOutQueueEntry writes an outgoing message with its metadata to a PacketBuffer and reads it back.
 */
using xEngine.Connector.ServerSocket;
using xEngine.Framework;
using System;
using System.Collections.Generic;
using System.Threading;

namespace peldaBex
{
    public class WireMessageOut
    {
        // holds the outgoing message and respective client info

        public Guid m_xEngine;
        public Guid m_clientGuid;
        public xWireMessageBase xwm;

        public WireMessageOut(xClientInfo client, xWireMessageBase xwm_)
        {
            // gGuid identifies the engine and m_clientGuid the resource, so the message carries
            // both ids as copied values.
            m_xEngine = client.gGuid;
            m_clientGuid = client.m_clientGuid;
            xwm = xwm_;
        }
    }

    public class WireMesssageIn
    {
        // holds the incoming message and respective client info
        public Guid m_clientGuid;
        public xWireMessageBase xwm;

        public WireMesssageIn( Guid client, xWireMessageBase xwm_)
        {
            m_clientGuid = client;
            xwm = xwm_;
        }
    }

    public static class xClientDS
    { 

        public enum TimerAction
        {
            Start,
            Stop,
            Create
        }

        public static object SyncRoot
        {
            get { return (m_SyncRoot); }
        }


        /// <summary>
        /// Guards xClientList and the timer calls below; the queues are not locked by it in this
        /// file.
        /// </summary>
        static object m_SyncRoot = new object();

        /// <summary>
        /// Must be assigned before Disconnect is called, because Disconnect uses it without a null
        /// check.
        /// </summary>
        public static xEngine.Connector.ServerSocket.ServerSocket m_connector;


        /// <summary>
        /// incoming messages to server
        /// </summary>
        public static SyncList<WireMesssageIn> m_wireMsgInQue = new SyncList<WireMesssageIn>();
        /// <summary>
        /// outgoing messages from server
        /// </summary>
        public static SyncList<WireMessageOut> m_wireMsgOutQue = new SyncList<WireMessageOut>();
        /// <summary>
        /// heartbeat and other stat colection 
        /// </summary>
        public static List<xClientInfo> xClientList = new List<xClientInfo>();

        /// <summary>
        /// return client of xEngine with matching guid
        /// </summary>
        public static xClientInfo GetClientInfo(Guid guid_)
        {
            // Find returns the first match, or null when no client has that engine guid.
            lock (SyncRoot)
            {
                // return xClientInfo with matching guid
                return (xClientList.Find(x => x.gGuid == guid_));
            }
        }

        /// <summary>
        /// Single client may have multiple xEngines
        /// </summary>
        public static xClientInfo GetClientInfoByResource(Guid resource)
        {
            lock (SyncRoot)
            {
                // returns found client with a given resourse guid or null
                return (xClientList.Find(x => x.m_clientGuid == resource));
            }
        }



        /// <summary>
        /// Adds to xClientList under SyncRoot, like the lookups and Close.
        /// </summary>
        public static void Open(Guid resource, Logger log_ = null)
        {
            // No timer is created here; Heartbeat with Create must run before Start has any
            // effect.
            xClientInfo info = new xClientInfo(log_);
            info.m_clientGuid = resource;
            lock (SyncRoot)
            {
                // There is no duplicate check, so opening the same resource twice adds two
                // entries, and the lookups and Close act only on the first.
                xClientList.Add(info);
            }
        }

        public static void Close(Guid resource)
        {

            // The lookup takes and releases the lock before the removal locks again; List.Remove
            // just returns false if the entry is already gone.
            xClientInfo info = GetClientInfoByResource(resource);
            if (info != null)
            {
                lock (SyncRoot)
                {
                    info.stopTimer();
                    xClientList.Remove(info);
                }
            }
        }

        public static void Disconnect(Guid resource)
        {
            xClientInfo info = GetClientInfoByResource(resource);
            if (info != null)
            {
                lock (SyncRoot)
                {
                    info.stopTimer();
                    // The entry stays in xClientList, so a later Close is still needed to drop it.
                    m_connector.DisconnectResource(resource);
                }
            }
        }
        public static void Heartbeat(TimerAction action, xClientInfo client)
        {
            lock (SyncRoot)
            {
                // Start and Stop do nothing until Create has made the timer, so the order is
                // Create, then Start. heartBeat should also be set first, since a due time of 0
                // fires the timeout at once.
                switch (action)
                {
                    case TimerAction.Start:
                        {
                            client.startTimer();
                        }
                        break;
                    case TimerAction.Stop:
                        {
                            client.stopTimer();
                        }
                        break;
                    case TimerAction.Create:
                        {
                            client.createTimer();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

    }



    public class xOutQueueEntry : IDiskQueueEntry
    {
        public Guid MessageUid
        {
            // MessageUid and Timestamp are public views of the explicit interface properties, so
            // both names read and write the same storage.
            get { return (((IDiskQueueEntry)this).DQE_EntryUid); }
            set { ((IDiskQueueEntry)this).DQE_EntryUid = value; }
        }

        public DateTime Timestamp
        {
            get { return (((IDiskQueueEntry)this).DQE_Timestamp); }
            set { ((IDiskQueueEntry)this).DQE_Timestamp = value; }
        }
        public Guid m_clientGuid { get; set; }
        public String ContainerXwmType { get; set; }
        public xWireMessageBase xwm { get; set; }
        public string status { get; set; }


        Guid IDiskQueueEntry.DQE_EntryUid { get; set; }
        DateTime IDiskQueueEntry.DQE_Timestamp { get; set; }
        kvStatusCode IDiskQueueEntry.DQE_Status { get; set; }


        /// <summary>
        /// DQE_Status is not part of the written data.
        /// </summary>
        void IDiskQueueEntry.DQE_Serialize(PacketBuffer pb_)
        {
            pb_.Write(MessageUid);
            pb_.WriteStringWithLen(ContainerXwmType);
            // Fields are written in a fixed order (uid, container type, timestamp text, status,
            // message type name, message body), and DQE_Deserialize reads them back in that same
            // order. The timestamp keeps whole seconds only.
            string str = Timestamp.Serialize("yyyyMMddHHmmss");
            pb_.WriteStringWithLen(str);
            pb_.WriteStringWithLen(status);
            // The assembly-qualified name lets Type.GetType find the message class on read; the
            // message itself must implement IDiskQueueEntry.
            pb_.WriteStringWithLen(this.xwm.GetType().AssemblyQualifiedName);
            ((IDiskQueueEntry)this.xwm).DQE_Serialize(pb_);
        }

        void IDiskQueueEntry.DQE_Deserialize(PacketBuffer pb_)
        {
            MessageUid = pb_.ReadGuid();
            ContainerXwmType = pb_.ReadStringWithLen();
            // An unparsable timestamp is ignored and leaves DateTime.MinValue.
            DateTime.TryParseExact(pb_.ReadStringWithLen(), "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out DateTime tmp);
            this.Timestamp = tmp;
            status = pb_.ReadStringWithLen();
            string type = pb_.ReadStringWithLen();
            // The message class needs a public parameterless constructor, and its own
            // DQE_Deserialize then consumes the remaining data.
            this.xwm = Activator.CreateInstance(Type.GetType(type)) as xWireMessageBase;
            ((IDiskQueueEntry)this.xwm).DQE_Deserialize(pb_);
        }
    }


    public class xClientInfo
    {
        public Guid gGuid = Guid.Empty;
        public string name = string.Empty;
        public Guid m_clientGuid = Guid.Empty;
        public xWireParseState m_ps = new xWireParseState();
        public List<xDevice> devices = new List<xDevice>();
        Logger m_log;
        /// <summary>
        /// Holds milliseconds; writing it directly skips the seconds-to-milliseconds conversion
        /// done in heartBeat.
        /// </summary>
        public Int32 heartBeat_;
        public System.Threading.Timer tHeartbeat;

        public xClientInfo(Logger log = null)
        {
            m_log = log;
        }

        public void tHeartbeatEvent(Object state)
        {
            // Runs on a thread-pool thread when the due time passes without a Stop or a new Start,
            // and disarms the timer so it fires once per arming.
            offLine = true;
            tHeartbeat.Change(Timeout.Infinite,Timeout.Infinite);

            foreach(var d in devices)
            {
                d.dev_status = DeviceStatus.OffLine;
            }
        }
        public void stopTimer()
        {
            if(tHeartbeat !=null)
                tHeartbeat.Change(Timeout.Infinite, Timeout.Infinite);
        }
        public void startTimer()
        {
            if (tHeartbeat != null)
                tHeartbeat.Change(heartBeat, Timeout.Infinite);
        }
        public void createTimer()
        {
            if(tHeartbeat==null)
                tHeartbeat = new System.Threading.Timer(tHeartbeatEvent, null, Timeout.Infinite, Timeout.Infinite);
        }
        public Int32 heartBeat
        {
            get
            {
                return heartBeat_;
            }
            set
            {
                // Takes seconds but stores milliseconds with a 50% margin. For example, 30 gives a
                // buffer of 15 and 45000 ms, while 5 gives 2 by integer division and 7000 ms.
                // Reading the property back returns the millisecond value.
                Int32 Seconds = value;
                Int32 buffer = Seconds / 2;
                heartBeat_ = (Seconds + buffer) * 1000; //Heartbeat is Server Supplied +50%*1000(miliseconds) 
                if (m_log != null)
                    m_log.Info(string.Format("Heartbeat set to {0} ms", heartBeat_));
            }
        }

        /// <summary>
        /// Writing offLine_ directly skips the log line that the offLine setter writes.
        /// </summary>
        public bool offLine_;
        public bool offLine
        {
            get
            {
                return offLine_;
            }
            set
            {
                offLine_ = value;
                if (m_log != null)
                {
                    string state = (value) ? "OffLine" : "On-Line";
                    m_log.Info("xEngine " + gGuid.ToString() + " state = " + state);
                }
            }
        }

    }

}
