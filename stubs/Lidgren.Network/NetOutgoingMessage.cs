// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Buffers.Binary;
using System.Text;

namespace Lidgren.Network
{
    public class NetOutgoingMessage
    {
        private byte[] data = new byte[32];
        private int length;

        internal NetOutgoingMessage()
        {
        }

        internal byte[] Data
        {
            get { return data; }
        }

        internal int Length
        {
            get { return length; }
        }

        public void Write(byte v)
        {
            Reserve(1)[0] = v;
        }

        public void Write(bool v)
        {
            // A bool takes a whole byte in this stub; Lidgren writes it as a single bit.
            Write(v ? (byte)1 : (byte)0);
        }

        public void Write(int v)
        {
            BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), v);
        }

        public void Write(long v)
        {
            BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), v);
        }

        public void Write(double v)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), v);
        }

        public void Write(float v)
        {
            BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), v);
        }

        // Int32 byte count, then UTF-8; null is written as the empty string.
        public void Write(string v)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(v ?? string.Empty);
            // The count is a fixed four-byte Int32 here, where Lidgren writes a variable-length
            // count.
            Write(bytes.Length);
            bytes.CopyTo(Reserve(bytes.Length));
        }

        public bool Encrypt(NetEncryption encryption)
        {
            data = encryption.Encrypt(data, length);
            length = data.Length;
            return true;
        }

        // Grows the buffer as needed and hands back the next count bytes.
        private Span<byte> Reserve(int count)
        {
            if (length + count > data.Length)
            {
                Array.Resize(ref data, Math.Max(data.Length * 2, length + count));
            }
            Span<byte> span = new Span<byte>(data, length, count);
            length += count;
            return span;
        }
    }
}
