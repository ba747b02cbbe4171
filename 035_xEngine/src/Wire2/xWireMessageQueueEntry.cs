using System;
using xEngine.Connector.ServerSocket;

namespace xEngine.Framework
{
    /// <summary>
    /// A wire message is a disk queue entry: its uid is the MessageUid, its queued form the
    /// message body.
    /// </summary>
    public abstract partial class xWireMessageBase : IDiskQueueEntry
    {
        Guid IDiskQueueEntry.DQE_EntryUid
        {
            get { return MessageUid; }
            set { MessageUid = value; }
        }

        DateTime IDiskQueueEntry.DQE_Timestamp { get; set; }

        kvStatusCode IDiskQueueEntry.DQE_Status { get; set; }

        void IDiskQueueEntry.DQE_Serialize(PacketBuffer pb_)
        {
            WriteBody(pb_);
        }

        void IDiskQueueEntry.DQE_Deserialize(PacketBuffer pb_)
        {
            ReadBody(pb_);
        }
    }
}
