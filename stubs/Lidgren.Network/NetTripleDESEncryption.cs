// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Security.Cryptography;
using System.Text;

namespace Lidgren.Network
{
    public class NetTripleDESEncryption : NetEncryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        // The SHA-256 of the key string gives the 24-byte key and the 8-byte IV.
        public NetTripleDESEncryption(NetPeer peer, string key)
            : base(peer)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            this.key = hash[..24];
            iv = hash[24..];
        }

        internal override byte[] Encrypt(byte[] data, int count)
        {
            using (TripleDES des = CreateCipher())
            {
                return des.EncryptCbc(new ReadOnlySpan<byte>(data, 0, count), iv);
            }
        }

        internal override byte[] Decrypt(byte[] data, int count)
        {
            using (TripleDES des = CreateCipher())
            {
                return des.DecryptCbc(new ReadOnlySpan<byte>(data, 0, count), iv);
            }
        }

        private TripleDES CreateCipher()
        {
            TripleDES des = TripleDES.Create();
            des.Key = key;
            return des;
        }
    }
}
