// Part of the replacement for Lidgren.Network (framed messages over TCP).

using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    // One TCP connection. A frame is an Int32 length (little-endian), then a kind byte,
    // a channel byte and the payload. The client sends Hail, the server answers Ack,
    // then both send Data; Bye carries the reason of a Disconnect.
    public class NetConnection
    {
        private const byte frameHail = 1;
        private const byte frameAck = 2;
        private const byte frameData = 3;
        private const byte frameBye = 4;
        private const int maxFrameLength = 16 * 1024 * 1024;

        private readonly NetPeer peer;
        private readonly object stateLock = new object();
        private readonly object sendLock = new object();
        private volatile NetConnectionStatus status;
        private volatile IPEndPoint remoteEndPoint;
        private Socket socket;
        private NetIncomingMessage remoteHailMessage;
        private bool announced;

        internal NetConnection(NetPeer peer, NetConnectionStatus status, IPEndPoint remoteEndPoint)
        {
            this.peer = peer;
            this.status = status;
            this.remoteEndPoint = Unmapped(remoteEndPoint);
        }

        public NetConnectionStatus Status
        {
            get { return status; }
        }

        public NetPeer Peer
        {
            get { return peer; }
        }

        // Server side: the hail the client sent with Connect.
        public NetIncomingMessage RemoteHailMessage
        {
            get { return remoteHailMessage; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
        }

        public object Tag { get; set; }

        public void Disconnect(string bye)
        {
            // This stub closes at once and goes straight to Disconnected, skipping the
            // Disconnecting status that Lidgren reports first.
            Close(bye, true);
        }

        internal NetSendResult Send(NetOutgoingMessage msg, int sequenceChannel)
        {
            // This stub accepts channels 0 to 255, where Lidgren allows only 0 to 31 per delivery
            // method.
            if (sequenceChannel < 0 || sequenceChannel > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(sequenceChannel));
            }
            if (status != NetConnectionStatus.Connected)
            {
                return NetSendResult.FailedNotConnected;
            }
            try
            {
                WriteFrame(frameData, sequenceChannel, msg.Data, msg.Length);
                return NetSendResult.Sent;
            }
            catch (Exception)
            {
                Close("Connection lost", false);
                return NetSendResult.FailedNotConnected;
            }
        }

        internal void StartConnect(string host, int port, byte[] hail, bool ipv6, float timeout)
        {
            announced = true; // the client's owner hears how every attempt ends
            StartThread(() => RunClient(host, port, hail, ipv6, timeout), "NetClient to " + host + ":" + port);
        }

        internal void StartAccepted(Socket accepted, float timeout)
        {
            socket = accepted;
            StartThread(() => RunServer(timeout), "NetServer from " + remoteEndPoint);
        }

        private void RunClient(string host, int port, byte[] hail, bool ipv6, float timeout)
        {
            string failure = "Could not connect to " + host + ":" + port;
            try
            {
                DateTime deadline = DateTime.UtcNow.AddSeconds(timeout);
                AddressFamily family = ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
                remoteEndPoint = new IPEndPoint(Resolve(host, family), port);
                Socket connecting;
                // Like a handshake over UDP, a refused attempt is sent again until the timeout.
                while (true)
                {
                    connecting = new Socket(family, SocketType.Stream, ProtocolType.Tcp);
                    connecting.NoDelay = true;
                    lock (stateLock)
                    {
                        if (status == NetConnectionStatus.Disconnected)
                        {
                            connecting.Dispose();
                            return;
                        }
                        socket = connecting;
                    }
                    try
                    {
                        using (CancellationTokenSource cancel = new CancellationTokenSource(Remaining(deadline)))
                        {
                            connecting.ConnectAsync(remoteEndPoint, cancel.Token).AsTask().GetAwaiter().GetResult();
                        }
                        break;
                    }
                    catch (SocketException) when (DateTime.UtcNow.AddMilliseconds(500) < deadline)
                    {
                        connecting.Dispose();
                        Thread.Sleep(250);
                    }
                }
                WriteFrame(frameHail, 0, hail, hail.Length);
                connecting.ReceiveTimeout = Remaining(deadline);
                byte kind;
                int channel;
                ReadFrame(out kind, out channel);
                if (kind != frameAck)
                {
                    throw new InvalidDataException("Expected the server's acknowledgement.");
                }
                // After the handshake the receive timeout is cleared, so a silent peer is never
                // timed out in this stub, unlike Lidgren, which drops a connection whose
                // heartbeats stop for ConnectionTimeout seconds.
                connecting.ReceiveTimeout = 0;
                failure = "Connection lost";
                if (SetConnected())
                {
                    ReceiveLoop();
                }
            }
            catch (Exception)
            {
                Close(failure, false);
            }
        }

        private void RunServer(float timeout)
        {
            try
            {
                socket.ReceiveTimeout = Math.Max(1, (int)(timeout * 1000));
                byte kind;
                int channel;
                byte[] hail = ReadFrame(out kind, out channel);
                if (kind != frameHail)
                {
                    throw new InvalidDataException("Expected the client's hail.");
                }
                socket.ReceiveTimeout = 0;
                remoteHailMessage = new NetIncomingMessage(NetIncomingMessageType.Data, this, 0, hail);
                WriteFrame(frameAck, 0, Array.Empty<byte>(), 0);
                if (SetConnected())
                {
                    ReceiveLoop();
                }
            }
            catch (Exception)
            {
                Close("Connection lost", false);
            }
        }

        private void ReceiveLoop()
        {
            while (true)
            {
                byte kind;
                int channel;
                byte[] payload = ReadFrame(out kind, out channel);
                if (kind == frameBye)
                {
                    Close(new NetIncomingMessage(NetIncomingMessageType.Data, this, 0, payload).ReadString(), false);
                    return;
                }
                if (kind != frameData)
                {
                    throw new InvalidDataException("Unexpected frame kind " + kind + ".");
                }
                lock (stateLock)
                {
                    // Nothing may follow the Disconnected status in the queue.
                    if (status != NetConnectionStatus.Connected)
                    {
                        return;
                    }
                    peer.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, this, channel, payload));
                }
            }
        }

        private bool SetConnected()
        {
            lock (stateLock)
            {
                if (status == NetConnectionStatus.Disconnected)
                {
                    return false;
                }
                status = NetConnectionStatus.Connected;
                announced = true;
                peer.EnqueueStatus(this, NetConnectionStatus.Connected, "Connected");
                return true;
            }
        }

        // Closes once: says bye to the peer if asked and connected, then queues Disconnected.
        private void Close(string reason, bool sendBye)
        {
            Socket closing;
            bool wasConnected;
            bool notify;
            lock (stateLock)
            {
                if (status == NetConnectionStatus.Disconnected)
                {
                    return;
                }
                wasConnected = status == NetConnectionStatus.Connected;
                status = NetConnectionStatus.Disconnected;
                notify = announced;
                closing = socket;
            }
            if (closing != null)
            {
                if (sendBye && wasConnected)
                {
                    try
                    {
                        NetOutgoingMessage bye = new NetOutgoingMessage();
                        bye.Write(reason);
                        WriteFrame(frameBye, 0, bye.Data, bye.Length);
                    }
                    catch (Exception)
                    {
                        // the peer is gone already
                    }
                }
                try
                {
                    closing.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // not connected yet, or reset
                }
                closing.Dispose();
            }
            peer.ConnectionClosed(this);
            if (notify)
            {
                peer.EnqueueStatus(this, NetConnectionStatus.Disconnected, reason);
            }
        }

        private void WriteFrame(byte kind, int channel, byte[] payload, int count)
        {
            byte[] frame = new byte[6 + count];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 2 + count);
            frame[4] = kind;
            frame[5] = (byte)channel;
            Array.Copy(payload, 0, frame, 6, count);
            lock (sendLock)
            {
                int sent = 0;
                while (sent < frame.Length)
                {
                    sent += socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                }
            }
        }

        private byte[] ReadFrame(out byte kind, out int channel)
        {
            int length = BinaryPrimitives.ReadInt32LittleEndian(ReceiveExactly(4));
            if (length < 2 || length > maxFrameLength)
            {
                throw new InvalidDataException("Bad frame length " + length + ".");
            }
            byte[] body = ReceiveExactly(length);
            kind = body[0];
            channel = body[1];
            return body[2..];
        }

        private byte[] ReceiveExactly(int count)
        {
            byte[] buffer = new byte[count];
            int received = 0;
            while (received < count)
            {
                int n = socket.Receive(buffer, received, count - received, SocketFlags.None);
                if (n == 0)
                {
                    throw new EndOfStreamException("Closed by the remote end.");
                }
                received += n;
            }
            return buffer;
        }

        private static IPAddress Resolve(string host, AddressFamily family)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                address = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == family);
            }
            if (address == null || address.AddressFamily != family)
            {
                throw new SocketException((int)SocketError.AddressFamilyNotSupported);
            }
            return address;
        }

        private static int Remaining(DateTime deadline)
        {
            return Math.Max(1, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
        }

        // A dual-mode server sees IPv4 clients as ::ffff:a.b.c.d; report them as IPv4.
        private static IPEndPoint Unmapped(IPEndPoint endPoint)
        {
            if (endPoint != null && endPoint.Address.IsIPv4MappedToIPv6)
            {
                return new IPEndPoint(endPoint.Address.MapToIPv4(), endPoint.Port);
            }
            return endPoint;
        }

        private static void StartThread(ThreadStart run, string name)
        {
            // Each connection here runs its own background thread, while Lidgren serves all of a
            // peer's connections from one network thread.
            Thread thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
        }
    }
}
