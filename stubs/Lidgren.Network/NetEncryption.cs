// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    public abstract class NetEncryption
    {
        private readonly NetPeer peer;

        internal NetEncryption(NetPeer peer)
        {
            this.peer = peer;
        }

        // The peer the encryption was made for.
        internal NetPeer Peer
        {
            get { return peer; }
        }

        // Both return the whole new payload.
        internal abstract byte[] Encrypt(byte[] data, int count);

        internal abstract byte[] Decrypt(byte[] data, int count);
    }
}
