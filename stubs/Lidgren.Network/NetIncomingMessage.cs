// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lidgren.Network
{
    public class NetIncomingMessage
    {
        private readonly NetIncomingMessageType messageType;
        private readonly NetConnection senderConnection;
        private readonly int sequenceChannel;
        private byte[] data;
        private int position;

        internal NetIncomingMessage(NetIncomingMessageType messageType, NetConnection senderConnection, int sequenceChannel, byte[] data)
        {
            this.messageType = messageType;
            this.senderConnection = senderConnection;
            this.sequenceChannel = sequenceChannel;
            this.data = data;
        }

        public NetIncomingMessageType MessageType
        {
            get { return messageType; }
        }

        public int SequenceChannel
        {
            get { return sequenceChannel; }
        }

        public NetConnection SenderConnection
        {
            get { return senderConnection; }
        }

        public byte ReadByte()
        {
            // Values here take whole bytes, a bool one byte; Lidgren reads at bit level, where a
            // bool is one bit.
            return Take(1)[0];
        }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        }

        public long ReadInt64()
        {
            return BinaryPrimitives.ReadInt64LittleEndian(Take(8));
        }

        public double ReadDouble()
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
        }

        public float ReadFloat()
        {
            return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
        }

        public string ReadString()
        {
            // This stub reads a fixed four-byte count, where Lidgren reads a variable-length one.
            int count = ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException("Malformed message: negative string length.");
            }
            return Encoding.UTF8.GetString(Take(count));
        }

        // On failure (wrong key, not encrypted) the message is left as it was.
        public bool Decrypt(NetEncryption encryption)
        {
            try
            {
                data = encryption.Decrypt(data, data.Length);
            }
            catch (CryptographicException)
            {
                return false;
            }
            position = 0;
            return true;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count > data.Length - position)
            {
                throw new EndOfStreamException("Malformed message: read past the end.");
            }
            ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(data, position, count);
            position += count;
            return span;
        }
    }
}
