// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        private volatile NetConnection connection;

        public NetClient(NetPeerConfiguration config)
            : base(config)
        {
        }

        public NetConnection ServerConnection
        {
            get
            {
                NetConnection current = connection;
                return current != null && current.Status == NetConnectionStatus.Connected ? current : null;
            }
        }

        public NetConnectionStatus ConnectionStatus
        {
            get
            {
                NetConnection current = connection;
                return current == null ? NetConnectionStatus.Disconnected : current.Status;
            }
        }

        // Returns at once; the outcome arrives as a StatusChanged message.
        public NetConnection Connect(string host, int port, NetOutgoingMessage hailMessage)
        {
            // Unlike Lidgren's NetClient, which logs a warning and returns null when a connection
            // exists, this stub throws while one is connecting or connected.
            if (!IsRunning)
            {
                throw new InvalidOperationException("Call Start() before Connect().");
            }
            NetConnection current = connection;
            if (current != null && current.Status != NetConnectionStatus.Disconnected)
            {
                throw new InvalidOperationException("Already connected or connecting.");
            }
            byte[] hail = new byte[hailMessage == null ? 0 : hailMessage.Length];
            if (hailMessage != null)
            {
                Array.Copy(hailMessage.Data, hail, hail.Length);
            }
            current = new NetConnection(this, NetConnectionStatus.InitiatedConnect, null);
            connection = current;
            current.StartConnect(host, port, hail, Configuration.EnableIPv6, Configuration.ConnectionTimeout);
            return current;
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            // The delivery method is dropped here; Lidgren honours it over UDP.
            return SendMessage(msg, method, 0);
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
        {
            NetConnection current = connection;
            return current == null ? NetSendResult.FailedNotConnected : current.Send(msg, sequenceChannel);
        }

        public void Disconnect(string bye)
        {
            NetConnection current = connection;
            if (current != null)
            {
                current.Disconnect(bye);
            }
        }

        internal override void OnStart()
        {
        }

        internal override void OnShutdown(string bye)
        {
            Disconnect(bye);
        }
    }
}
