using System;
using System.Collections.Generic;
using System.Net.Sockets;
using xEngine.Framework;

namespace xEngine.Connector.ServerSocket
{
    /// <summary>
    /// An entry of a disk-backed message queue: its uid, time, status, and its serialized form.
    /// </summary>
    public interface IDiskQueueEntry
    {
        Guid DQE_EntryUid { get; set; }
        DateTime DQE_Timestamp { get; set; }
        kvStatusCode DQE_Status { get; set; }
        void DQE_Serialize(PacketBuffer pb_);
        void DQE_Deserialize(PacketBuffer pb_);
    }

    /// <summary>
    /// Which finished samples an output device reports (bit flags).
    /// </summary>
    [Flags]
    public enum kvOutputFinal
    {
        collectedSamples = 0x1
    }

    /// <summary>
    /// Who gets a report by e-mail (bit flags of an e-mail device's attributes).
    /// </summary>
    [Flags]
    public enum kvEmailConfig
    {
        HomeClinicianOrderPhysician = 0x1,
        HomeClinicianPrimaryPhysician = 0x2,
        HomeClinicianDefaultDoctor = 0x4,
        ClinicOrderingLaboratory = 0x8,
        HomeLocation = 0x10
    }

    /// <summary>
    /// The server side of the engine connections: the connected resources (client sockets) by
    /// their uid.
    /// </summary>
    public class ServerSocket
    {
        private readonly Dictionary<Guid, Socket> m_resources = new Dictionary<Guid, Socket>();

        /// <summary>
        /// Takes a connected client socket and returns the uid of the new resource.
        /// </summary>
        public Guid AddResource(Socket socket_)
        {
            Guid uid = Guid.NewGuid();
            lock (m_resources)
                m_resources[uid] = socket_;
            return uid;
        }

        /// <summary>
        /// Closes the resource's connection and forgets it; an unknown uid is ignored.
        /// </summary>
        public void DisconnectResource(Guid resource_)
        {
            Socket socket;
            lock (m_resources)
            {
                if (!m_resources.TryGetValue(resource_, out socket))
                    return;
                m_resources.Remove(resource_);
            }
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            socket.Close();
        }
    }
}
