using System;
using System.Collections.Generic;

namespace xEngine.Framework
{
    /// <summary>
    /// Base of every wire message. A frame is a 5-byte header - the message type (1 byte) and the
    /// body length (Int32, little-endian) - followed by the body: the common fields written here,
    /// then the fields a message class adds in its WriteBody/ReadBody overrides.
    /// </summary>
    public abstract partial class xWireMessageBase
    {
        public const int HeaderLength = 5;

        public Guid MessageUid { get; set; } = Guid.NewGuid();
        public Guid RefMessageUid { get; set; }
        public kvKey SendingEntityUidType { get; set; }
        public Guid SendingEntityUid { get; set; }
        public kvKey RecipientEntityUidType { get; set; }
        public Guid RecipientEntityUid { get; set; }
        public Guid SourceDeviceUid { get; set; }
        public kvKey BlobType { get; set; }
        public byte[] BinaryBlob { get; set; }
        public string StringBlob { get; set; }
        public xParamDictionary Params { get; set; } = new xParamDictionary();

        public abstract kvMessageType MessageType { get; }

        /// <summary>
        /// The whole frame: header and body.
        /// </summary>
        public byte[] Serialize()
        {
            PacketBuffer body = new PacketBuffer();
            WriteBody(body);

            PacketBuffer frame = new PacketBuffer();
            frame.Write((byte)MessageType);
            frame.Write(body.Length);
            frame.Write(body.GetRangeCopy(0, body.Length), 0, body.Length);
            return frame.GetRangeCopy(0, frame.Length);
        }

        public static implicit operator byte[](xWireMessageBase xwm_)
        {
            return xwm_ == null ? null : xwm_.Serialize();
        }

        /// <summary>
        /// Reads a body of the given message type at the buffer's read position.
        /// </summary>
        public static xWireMessageBase Deserialize(kvMessageType type_, PacketBuffer pb_)
        {
            Type type;
            if (!MessageTypes.TryGetValue(type_, out type))
                throw new InvalidOperationException("Unknown wire message type " + type_);
            xWireMessageBase xwm = (xWireMessageBase)Activator.CreateInstance(type);
            xwm.ReadBody(pb_);
            return xwm;
        }

        /// <summary>
        /// Takes the next complete frame out of the parse state; null while none is complete.
        /// </summary>
        public static xWireMessageBase Deserialize(xWireParseState ps_)
        {
            if (!ps_.TryParseHeader())
                return null;
            kvMessageType type = ps_.MessageType;
            return Deserialize(type, new PacketBuffer(ps_.TakeBody()));
        }

        protected virtual void WriteBody(PacketBuffer pb_)
        {
            pb_.Write(MessageUid);
            pb_.Write(RefMessageUid);
            pb_.Write((int)SendingEntityUidType);
            pb_.Write(SendingEntityUid);
            pb_.Write((int)RecipientEntityUidType);
            pb_.Write(RecipientEntityUid);
            pb_.Write(SourceDeviceUid);
            pb_.Write((int)BlobType);
            pb_.WriteBytesWithLen(BinaryBlob);
            pb_.WriteStringWithLen(StringBlob);
            pb_.Write(Params.Count);
            foreach (KeyValuePair<string, string> param in Params)
            {
                pb_.WriteStringWithLen(param.Key);
                pb_.WriteStringWithLen(param.Value);
            }
        }

        protected virtual void ReadBody(PacketBuffer pb_)
        {
            MessageUid = pb_.ReadGuid();
            RefMessageUid = pb_.ReadGuid();
            SendingEntityUidType = (kvKey)pb_.ReadInt32();
            SendingEntityUid = pb_.ReadGuid();
            RecipientEntityUidType = (kvKey)pb_.ReadInt32();
            RecipientEntityUid = pb_.ReadGuid();
            SourceDeviceUid = pb_.ReadGuid();
            BlobType = (kvKey)pb_.ReadInt32();
            BinaryBlob = pb_.ReadBytesWithLen();
            StringBlob = pb_.ReadStringWithLen();
            Params = new xParamDictionary();
            int count = pb_.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = pb_.ReadStringWithLen();
                Params.Add(key, pb_.ReadStringWithLen());
            }
        }

        private static Dictionary<kvMessageType, Type> s_messageTypes;

        /// <summary>
        /// The message classes of this assembly by their message type.
        /// </summary>
        private static Dictionary<kvMessageType, Type> MessageTypes
        {
            get
            {
                if (s_messageTypes == null)
                {
                    var types = new Dictionary<kvMessageType, Type>();
                    foreach (Type type in typeof(xWireMessageBase).Assembly.GetTypes())
                    {
                        if (type.IsAbstract || !type.IsSubclassOf(typeof(xWireMessageBase)) || type.GetConstructor(Type.EmptyTypes) == null)
                            continue;
                        types[((xWireMessageBase)Activator.CreateInstance(type)).MessageType] = type;
                    }
                    s_messageTypes = types;
                }
                return s_messageTypes;
            }
        }
    }

    /// <summary>
    /// Gathers received bytes until a whole frame is there.
    /// </summary>
    public class xWireParseState
    {
        private byte[] m_data = new byte[4096];
        private int m_count;

        public void AppendData(byte[] data_, int length_)
        {
            if (m_count + length_ > m_data.Length)
                Array.Resize(ref m_data, Math.Max(m_data.Length * 2, m_count + length_));
            Buffer.BlockCopy(data_, 0, m_data, m_count, length_);
            m_count += length_;
        }

        public kvMessageType MessageType
        {
            get { return (kvMessageType)m_data[0]; }
        }

        private int BodyLength
        {
            get { return BitConverter.ToInt32(m_data, 1); }
        }

        /// <summary>
        /// True when a complete frame is buffered.
        /// </summary>
        public bool TryParseHeader()
        {
            return m_count >= xWireMessageBase.HeaderLength && m_count - xWireMessageBase.HeaderLength >= BodyLength;
        }

        /// <summary>
        /// Removes the first frame and returns its body.
        /// </summary>
        public byte[] TakeBody()
        {
            int length = BodyLength;
            int frame = xWireMessageBase.HeaderLength + length;
            byte[] body = new byte[length];
            Buffer.BlockCopy(m_data, xWireMessageBase.HeaderLength, body, 0, length);
            Buffer.BlockCopy(m_data, frame, m_data, 0, m_count - frame);
            m_count -= frame;
            return body;
        }
    }
}
