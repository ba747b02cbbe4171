/*
 * Keeps a live range of m_data, from m_start up to m_end, with the read position m_pos inside it;
 * all three are absolute indexes into the array. Reads check the range through Need before moving
 * m_pos. Writes go through Reserve, which moves the range into a new owned array when space runs
 * out or the array is not owned, rebasing all three positions. GetRangeCopy and Length work
 * relative to m_start.
 */
using System;
using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// A growable byte buffer with a read position. Writes append at the end, reads advance the
    /// position; integers are little-endian, strings and byte arrays carry an Int32 length before
    /// them (-1 for null). A buffer built over an array with copy_ false reads that array in place
    /// and copies it only when written to.
    /// </summary>
    public class PacketBuffer
    {
        private byte[] m_data;
        /// <summary>
        /// The offset of the first byte in m_data, which is 0 once the buffer owns a copy.
        /// </summary>
        private int m_start;
        private int m_end;
        private int m_pos;
        /// <summary>
        /// When false, m_data is the caller's array and is only read, never written.
        /// </summary>
        private bool m_owned;

        public PacketBuffer()
        {
            m_data = new byte[256];
            m_owned = true;
        }

        public PacketBuffer(byte[] data_) : this(data_, 0, data_.Length, true)
        {
        }

        /// <summary>
        /// The view runs from offset_ to the end of the array.
        /// </summary>
        public PacketBuffer(byte[] data_, int offset_) : this(data_, offset_, data_.Length - offset_, true)
        {
        }

        public PacketBuffer(byte[] data_, int offset_, bool copy_) : this(data_, offset_, data_.Length - offset_, copy_)
        {
        }

        public PacketBuffer(byte[] data_, int offset_, int length_) : this(data_, offset_, length_, true)
        {
        }

        public PacketBuffer(byte[] data_, int offset_, int length_, bool copy_)
        {
            if (copy_)
            {
                m_data = new byte[length_];
                Buffer.BlockCopy(data_, offset_, m_data, 0, length_);
                m_start = 0;
            }
            else
            {
                m_data = data_;
                m_start = offset_;
            }
            m_end = m_start + length_;
            m_pos = m_start;
            // A copied array belongs to the buffer. One taken in place is copied on the first
            // write.
            m_owned = copy_;
        }

        public int Length
        {
            // Counts every byte in the range, read or not; it is not the number of bytes left to
            // read.
            get { return m_end - m_start; }
        }

        public byte[] GetRangeCopy(int start_, int count_)
        {
            // start_ is relative to the range: with m_start 10, start_ 2 and count_ 3, bytes 12 to
            // 14 of m_data are copied.
            if (start_ < 0 || count_ < 0 || start_ + count_ > Length)
                throw new ArgumentOutOfRangeException("start_");
            byte[] copy = new byte[count_];
            Buffer.BlockCopy(m_data, m_start + start_, copy, 0, count_);
            return copy;
        }

        #region Write

        public void Write(byte value_)
        {
            Reserve(1);
            // Writing moves only m_end, so the new byte becomes readable after any unread ones.
            m_data[m_end++] = value_;
        }

        public void Write(int value_)
        {
            Write(BitConverter.GetBytes(value_), 0, 4);
        }

        public void Write(Guid value_)
        {
            Write(value_.ToByteArray(), 0, 16);
        }

        public void Write(byte[] data_, int offset_, int count_)
        {
            Reserve(count_);
            Buffer.BlockCopy(data_, offset_, m_data, m_end, count_);
            m_end += count_;
        }

        public void WriteBytesWithLen(byte[] data_)
        {
            if (data_ == null)
            {
                // -1 marks null, unlike 0, which marks an empty array.
                Write(-1);
                return;
            }
            Write(data_.Length);
            Write(data_, 0, data_.Length);
        }

        public void WriteStringWithLen(string value_)
        {
            // The length written is the UTF-8 byte count, so "é" is written as 2.
            WriteBytesWithLen(value_ == null ? null : Encoding.UTF8.GetBytes(value_));
        }

        #endregion

        #region Read

        public byte ReadByte()
        {
            Need(1);
            return m_data[m_pos++];
        }

        public int ReadInt32()
        {
            Need(4);
            int value = BitConverter.ToInt32(m_data, m_pos);
            m_pos += 4;
            return value;
        }

        public Guid ReadGuid()
        {
            return new Guid(ReadBytes(16));
        }

        public byte[] ReadBytes(int count_)
        {
            Need(count_);
            byte[] data = new byte[count_];
            Buffer.BlockCopy(m_data, m_pos, data, 0, count_);
            m_pos += count_;
            return data;
        }

        public byte[] ReadBytesWithLen()
        {
            int len = ReadInt32();
            // Any negative length reads as null.
            return len < 0 ? null : ReadBytes(len);
        }

        public string ReadStringWithLen()
        {
            byte[] data = ReadBytesWithLen();
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        #endregion

        private void Need(int count_)
        {
            // Negative counts are rejected, and the m_end bound keeps reads inside the view even
            // when the array extends past it.
            if (count_ < 0 || m_pos + count_ > m_end)
                throw new InvalidOperationException("Read past the end of the packet");
        }

        private void Reserve(int count_)
        {
            // Returns early only when the buffer owns the array and it has room, so a borrowed
            // array is never written to.
            if (m_owned && m_end + count_ <= m_data.Length)
                return;
            // Doubles what is needed: a Length of 200 plus 100 gives 600. The size is never less
            // than 256.
            byte[] data = new byte[Math.Max(256, (Length + count_) * 2)];
            Buffer.BlockCopy(m_data, m_start, data, 0, Length);
            // Subtracting m_start points the positions at the same bytes in the new array, e.g.
            // m_start 10 and m_pos 14 give m_pos 4.
            m_pos -= m_start;
            m_end -= m_start;
            m_start = 0;
            m_data = data;
            m_owned = true;
        }
    }
}
