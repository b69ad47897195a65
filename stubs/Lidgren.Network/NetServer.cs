// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        private readonly object connectionsLock = new object();
        private readonly List<NetConnection> connections = new List<NetConnection>();
        private Socket listener;

        public NetServer(NetPeerConfiguration config)
            : base(config)
        {
        }

        // Only the connected ones; those still waiting for their hail are left out.
        public List<NetConnection> Connections
        {
            get
            {
                lock (connectionsLock)
                {
                    return connections.FindAll(c => c.Status == NetConnectionStatus.Connected);
                }
            }
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            return SendMessage(msg, recipient, method, 0);
        }

        /// <summary>
        /// The delivery method is ignored: every message goes the same way over the TCP stream,
        /// whereas Lidgren honours the chosen method over UDP.
        /// </summary>
        public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
        {
            if (recipient == null)
            {
                throw new ArgumentNullException(nameof(recipient));
            }
            return recipient.Send(msg, sequenceChannel);
        }

        public void SendMessage(NetOutgoingMessage msg, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
        {
            foreach (NetConnection recipient in recipients)
            {
                SendMessage(msg, recipient, method, sequenceChannel);
            }
        }

        public void SendToAll(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            SendMessage(msg, Connections, method, 0);
        }

        /// <summary>
        /// Listens on a TCP socket with a backlog of 64 and accepts on its own background thread,
        /// whereas Lidgren binds a single UDP socket.
        /// </summary>
        internal override void OnStart()
        {
            bool ipv6 = Configuration.EnableIPv6;
            Socket socket = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (ipv6)
                {
                    socket.DualMode = true;
                }
                socket.Bind(new IPEndPoint(ipv6 ? IPAddress.IPv6Any : IPAddress.Any, Configuration.Port));
                socket.Listen(64);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            Port = ((IPEndPoint)socket.LocalEndPoint).Port;
            lock (connectionsLock)
            {
                listener = socket;
            }
            Thread thread = new Thread(() => AcceptLoop(socket));
            thread.IsBackground = true;
            thread.Name = "NetServer accept " + Port;
            thread.Start();
        }

        internal override void OnShutdown(string bye)
        {
            Socket socket;
            List<NetConnection> all;
            lock (connectionsLock)
            {
                socket = listener;
                listener = null;
                all = new List<NetConnection>(connections);
            }
            if (socket != null)
            {
                socket.Dispose();
            }
            foreach (NetConnection connection in all)
            {
                connection.Disconnect(bye);
            }
        }

        internal override void ConnectionClosed(NetConnection connection)
        {
            lock (connectionsLock)
            {
                connections.Remove(connection);
            }
        }

        private void AcceptLoop(Socket socket)
        {
            while (true)
            {
                Socket accepted;
                try
                {
                    accepted = socket.Accept();
                }
                catch (Exception)
                {
                    return; // the listener was closed by Shutdown
                }
                accepted.NoDelay = true;
                NetConnection connection = new NetConnection(this, NetConnectionStatus.ReceivedInitiation, (IPEndPoint)accepted.RemoteEndPoint);
                lock (connectionsLock)
                {
                    if (listener != socket)
                    {
                        accepted.Dispose();
                        return;
                    }
                    connections.Add(connection);
                }
                connection.StartAccepted(accepted, Configuration.ConnectionTimeout);
            }
        }
    }
}
