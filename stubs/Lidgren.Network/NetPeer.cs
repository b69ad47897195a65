// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Collections.Concurrent;

namespace Lidgren.Network
{
    /// <summary>
    /// Abstract here with an internal constructor; in Lidgren, NetPeer is a concrete class that can
    /// be created directly.
    /// </summary>
    public abstract class NetPeer
    {
        private readonly NetPeerConfiguration configuration;
        private readonly ConcurrentQueue<NetIncomingMessage> incoming = new ConcurrentQueue<NetIncomingMessage>();
        private readonly object runLock = new object();
        private volatile bool running;

        internal NetPeer(NetPeerConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            this.configuration = configuration;
        }

        public NetPeerConfiguration Configuration
        {
            get { return configuration; }
        }

        // Server: the port bound by Start(); client: 0.
        public int Port { get; internal set; }

        internal bool IsRunning
        {
            get { return running; }
        }

        public void Start()
        {
            lock (runLock)
            {
                if (running)
                {
                    return;
                }
                OnStart();
                running = true;
            }
        }

        /// <summary>
        /// Closes everything at once on the calling thread, unlike Lidgren, where Shutdown only
        /// requests it and the network thread disconnects later.
        /// </summary>
        public void Shutdown(string bye)
        {
            lock (runLock)
            {
                running = false;
                OnShutdown(bye);
            }
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage msg;
            return incoming.TryDequeue(out msg) ? msg : null;
        }

        internal void Enqueue(NetIncomingMessage msg)
        {
            incoming.Enqueue(msg);
        }

        // Payload: (byte)status, then the reason string.
        internal void EnqueueStatus(NetConnection connection, NetConnectionStatus status, string reason)
        {
            NetOutgoingMessage payload = new NetOutgoingMessage();
            payload.Write((byte)status);
            payload.Write(reason);
            byte[] bytes = new byte[payload.Length];
            Array.Copy(payload.Data, bytes, bytes.Length);
            Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, connection, 0, bytes));
        }

        internal virtual void ConnectionClosed(NetConnection connection)
        {
        }

        internal abstract void OnStart();

        internal abstract void OnShutdown(string bye);
    }
}
