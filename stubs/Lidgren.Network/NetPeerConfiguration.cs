// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        private readonly string appIdentifier;

        public NetPeerConfiguration(string appIdentifier)
        {
            this.appIdentifier = appIdentifier;
            ConnectionTimeout = 25f;
        }

        public string AppIdentifier
        {
            get { return appIdentifier; }
        }

        // Seconds a connect attempt (or a server waiting for the hail) may take.
        public float ConnectionTimeout { get; set; }

        // Client: connect over IPv6. Server: listen dual-mode on IPv6Any.
        public bool EnableIPv6 { get; set; }

        // Server: the port to listen on; 0 picks a free one.
        public int Port { get; set; }
    }
}
