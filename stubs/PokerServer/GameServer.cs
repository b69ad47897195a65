// Part of the stand-in for the game server: connections, accounts, the lobby and the message loop.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lidgren.Network;

namespace PokerServer
{
    public class GameServer
    {
        private const int encryptionChannel = 1;

        private readonly ServerSettings settings;
        private readonly object gate = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Table> tables = new List<Table>();
        private NetServer server;
        private Thread loop;
        private volatile bool running;
        private int lastHandId;

        public GameServer(ServerSettings settings)
        {
            this.settings = settings ?? new ServerSettings();
            tables.Add(new Table(this, 1, "Heads Up", 2, Rules.Holdem, Limit.NoLimit, 0.5, 1, 20, 100, ""));
            tables.Add(new Table(this, 2, "Holdem Five", 5, Rules.Holdem, Limit.NoLimit, 1, 2, 40, 200, ""));
            tables.Add(new Table(this, 3, "Omaha Four", 5, Rules.Omaha4, Limit.PotLimit, 1, 2, 40, 200, ""));
            tables.Add(new Table(this, 4, "Omaha Five", 5, Rules.Omaha5, Limit.PotLimit, 1, 2, 40, 200, ""));
            tables.Add(new Table(this, 5, "Private", 5, Rules.Holdem, Limit.NoLimit, 1, 2, 40, 200, "secret"));
        }

        public int Port { get; private set; }

        internal ServerSettings Settings
        {
            get { return settings; }
        }

        public void Start()
        {
            lock (gate)
            {
                if (server != null)
                {
                    return;
                }
                NetPeerConfiguration config = new NetPeerConfiguration("PokerApp");
                config.Port = settings.Port;
                config.EnableIPv6 = true;
                server = new NetServer(config);
                server.Start();
                Port = server.Port;
                running = true;
                loop = new Thread(Run);
                loop.IsBackground = true;
                loop.Name = "PokerServer loop";
                loop.Start();
            }
        }

        public void Stop()
        {
            Thread thread;
            lock (gate)
            {
                if (server == null || !running)
                {
                    return;
                }
                running = false;
                foreach (Table table in tables)
                {
                    try
                    {
                        table.SendShutdown("Server is shutting down");
                    }
                    catch (Exception e)
                    {
                        Log("Shutdown notice for table " + table.Id + " failed: " + e.Message);
                    }
                }
                server.Shutdown("Server is shutting down");
                thread = loop;
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
        }

        private void Run()
        {
            while (running)
            {
                bool busy = false;
                lock (gate)
                {
                    if (!running)
                    {
                        break;
                    }
                    NetIncomingMessage msg;
                    while ((msg = server.ReadMessage()) != null)
                    {
                        busy = true;
                        try
                        {
                            Handle(msg);
                        }
                        catch (Exception e)
                        {
                            Log("Could not handle a message: " + e.GetType().Name + ": " + e.Message);
                        }
                    }
                    DateTime now = DateTime.UtcNow;
                    foreach (Table table in tables)
                    {
                        try
                        {
                            table.Tick(now);
                        }
                        catch (Exception e)
                        {
                            Log("Table " + table.Id + " timer failed: " + e.GetType().Name + ": " + e.Message);
                        }
                    }
                }
                if (!busy)
                {
                    Thread.Sleep(5);
                }
            }
        }

        internal static void Log(string text)
        {
            Console.WriteLine("[PokerServer] " + text);
        }

        private void Handle(NetIncomingMessage msg)
        {
            NetConnection connection = msg.SenderConnection;
            if (msg.MessageType == NetIncomingMessageType.StatusChanged)
            {
                NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
                if (status == NetConnectionStatus.Connected)
                {
                    OnConnected(connection);
                }
                else if (status == NetConnectionStatus.Disconnected)
                {
                    OnDisconnected(connection);
                }
                return;
            }
            if (msg.MessageType != NetIncomingMessageType.Data || connection == null)
            {
                return;
            }
            if (msg.SequenceChannel == encryptionChannel && !msg.Decrypt(new NetTripleDESEncryption(server, settings.EncryptionKey)))
            {
                Log("Could not decrypt a message from " + connection.RemoteEndPoint);
                return;
            }
            HandleData(msg, connection);
        }

        private void OnConnected(NetConnection connection)
        {
            string version = string.Empty;
            string name = string.Empty;
            string password = string.Empty;
            NetIncomingMessage hail = connection.RemoteHailMessage;
            if (hail != null)
            {
                try
                {
                    version = hail.ReadString();
                    name = hail.ReadString();
                    password = hail.ReadString();
                }
                catch (Exception)
                {
                    // a short hail: whatever was read stays
                }
            }

            NetOutgoingMessage reply = Create(MessageType.VersionInfo);
            reply.Write(version == settings.Version ? "yes" : "no");
            Send(connection, reply);

            Account account = Find(name);
            if (account != null && account.Password == password && !string.IsNullOrEmpty(password))
            {
                // Back at the tables it sits at: the connection views them again and gets their state.
                List<Table> seated = tables.Where(t => t.HasSeat(account)).ToList();
                foreach (Table table in seated)
                {
                    table.AddViewer(connection);
                }
                Bind(connection, account);
                foreach (Table table in seated)
                {
                    table.Resync(connection, account);
                }
            }
        }

        private void OnDisconnected(NetConnection connection)
        {
            foreach (Table table in tables)
            {
                table.RemoveViewer(connection);
            }
            Unbind(connection);
        }

        private void Bind(NetConnection connection, Account account)
        {
            Account previous = connection.Tag as Account;
            if (previous == account)
            {
                return;
            }
            if (previous != null)
            {
                Unbind(connection);
            }
            bool wasOffline = !account.Online;
            connection.Tag = account;
            account.Connections.Add(connection);
            if (wasOffline)
            {
                foreach (Table table in tables)
                {
                    table.UserConnection(account, true);
                }
                SendOnlineUsers();
            }
        }

        private void Unbind(NetConnection connection)
        {
            Account account = connection.Tag as Account;
            connection.Tag = null;
            if (account == null || !account.Connections.Remove(connection))
            {
                return;
            }
            if (!account.Online)
            {
                foreach (Table table in tables)
                {
                    table.UserConnection(account, false);
                }
                SendOnlineUsers();
            }
        }

        private Account Find(string name)
        {
            Account account;
            return name != null && accounts.TryGetValue(name, out account) ? account : null;
        }

        private Table FindTable(int id)
        {
            return tables.FirstOrDefault(t => t.Id == id);
        }

        private static bool IsTableRequest(MessageType type)
        {
            switch (type)
            {
                case MessageType.BuyinToTable:
                case MessageType.ExitTable:
                case MessageType.ChatMessage:
                case MessageType.TipDealer:
                case MessageType.RefillChipsRequest:
                case (MessageType)PacketTypes.FOLD:
                case (MessageType)PacketTypes.CHECK:
                case (MessageType)PacketTypes.CALL:
                case (MessageType)PacketTypes.RAISE:
                case (MessageType)PacketTypes.BET:
                case (MessageType)PacketTypes.TIMEBANK:
                case (MessageType)PacketTypes.POLLHANDID:
                case (MessageType)PacketTypes.RESYNC:
                case (MessageType)PacketTypes.TOGGLERIT:
                case (MessageType)PacketTypes.SITOUT:
                case (MessageType)PacketTypes.TOGGLESHOWHAND:
                case (MessageType)PacketTypes.TOGGLEPOSTBB:
                case (MessageType)PacketTypes.TOGGLEFOLDCHECK:
                case (MessageType)PacketTypes.REQUESTTABLEHANDHISTORY:
                    return true;
                default:
                    return false;
            }
        }

        private void HandleData(NetIncomingMessage msg, NetConnection connection)
        {
            MessageType type = (MessageType)msg.ReadByte();
            Account user = connection.Tag as Account;

            if (IsTableRequest(type))
            {
                int tableId = msg.ReadInt32();
                Table table = FindTable(tableId);
                if (table == null || user == null)
                {
                    Log("Ignored " + type + " for table " + tableId + (user == null ? " from a connection not logged in" : ""));
                    return;
                }
                table.AddViewer(connection);
                table.HandleRequest(type, msg, connection, user);
                return;
            }

            switch (type)
            {
                case MessageType.LoginResponse:
                    // Passwords come encrypted only, as the shared facts say.
                    if (msg.SequenceChannel == encryptionChannel)
                    {
                        Login(msg, connection);
                    }
                    break;

                case MessageType.RegisterAccountResponse:
                    Register(msg, connection);
                    break;

                case MessageType.TimeUpdate:
                    NetOutgoingMessage time = Create(MessageType.TimeUpdate);
                    time.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    Send(connection, time);
                    break;

                case MessageType.CreditsRequest:
                    if (user != null)
                    {
                        SendCredits(connection, user);
                    }
                    break;

                case MessageType.Logout:
                    if (user != null)
                    {
                        Logout(user);
                    }
                    break;

                case MessageType.TableList:
                    SendTableList(connection);
                    break;

                case MessageType.ConnectToTable:
                    ConnectToTable(msg, connection, user);
                    break;

                default:
                    Log("Ignored a message of type " + (byte)type);
                    break;
            }
        }

        private void Login(NetIncomingMessage msg, NetConnection connection)
        {
            string name = msg.ReadString();
            string password = msg.ReadString();
            string deviceId = msg.ReadString();

            Account account = Find(name);
            NetOutgoingMessage reply = Create(MessageType.LoginResponse);
            if (account == null || account.Password != password)
            {
                reply.Write(false);
                reply.Write("Wrong username or password.");
                SendEncrypted(connection, reply);
                return;
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                reply.Write(true);
                reply.Write("ID");
                SendEncrypted(connection, reply);
                return;
            }

            reply.Write(true);
            reply.Write("S_LOGIN");
            reply.Write(account.Name);
            SendEncrypted(connection, reply);
            SendCredits(connection, account);
            bool wasOnline = account.Online;
            Bind(connection, account);
            if (wasOnline)
            {
                SendOnlineUsers();
            }
            SendTableList(connection);
        }

        private void SendCredits(NetConnection connection, Account user)
        {
            NetOutgoingMessage credits = Create(MessageType.CreditsRequest);
            credits.Write(user.Credits);
            Send(connection, credits);
        }

        private void Register(NetIncomingMessage msg, NetConnection connection)
        {
            string name = msg.ReadString();
            string password = msg.ReadString();
            string email = msg.ReadString();
            string firstName = msg.ReadString();
            msg.ReadString(); // referral

            NetOutgoingMessage reply = Create(MessageType.RegisterAccountResponse);
            if (string.IsNullOrWhiteSpace(name))
            {
                reply.Write(false);
                reply.Write("Invalid username.");
            }
            else if (accounts.ContainsKey(name))
            {
                reply.Write(false);
                reply.Write("Username is already taken.");
            }
            else
            {
                accounts[name] = new Account
                {
                    Name = name,
                    Password = password,
                    Email = email,
                    FirstName = firstName,
                    Credits = settings.StartingCredits
                };
                reply.Write(true);
                reply.Write("Account created. You can now log in.");
                reply.Write(name);
            }
            SendEncrypted(connection, reply);
        }

        private void Logout(Account user)
        {
            foreach (Table table in tables)
            {
                table.StandUpUser(user);
            }
            foreach (NetConnection connection in user.Connections.ToList())
            {
                foreach (Table table in tables)
                {
                    table.RemoveViewer(connection);
                }
                NetOutgoingMessage reply = Create(MessageType.Logout);
                reply.Write(false);
                Send(connection, reply);
                connection.Tag = null;
            }
            user.Connections.Clear();
            SendOnlineUsers();
        }

        private void SendTableList(NetConnection connection)
        {
            NetOutgoingMessage list = Create(MessageType.TableList);
            list.Write(OnlineCount);
            list.Write(tables.Count);
            foreach (Table table in tables)
            {
                list.Write(table.Id);
                list.Write((byte)table.Rules);
                list.Write((byte)table.Limit);
                list.Write(table.Name);
                list.Write(table.SmallBlind);
                list.Write(table.BigBlind);
                list.Write(table.SeatedCount);
                list.Write(table.Size);
                list.Write(table.Password.Length > 0);
            }
            Send(connection, list);

            List<string> names = accounts.Values.Where(a => a.Online).Select(a => a.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            NetOutgoingMessage info = Create(MessageType.TableInfo);
            info.Write(names.Count);
            foreach (string name in names)
            {
                info.Write(name);
            }
            Send(connection, info);
        }

        private void ConnectToTable(NetIncomingMessage msg, NetConnection connection, Account user)
        {
            int tableId = msg.ReadInt32();
            string password = msg.ReadString();

            Table table = FindTable(tableId);
            string error = null;
            if (user == null)
            {
                error = "You are not logged in.";
            }
            else if (table == null)
            {
                error = "Table not found.";
            }
            else if (table.Password.Length > 0 && password != table.Password)
            {
                error = "Wrong password.";
            }
            if (error != null)
            {
                NetOutgoingMessage reply = Create(MessageType.ConnectToTable);
                reply.Write(false);
                reply.Write(false);
                reply.Write(error);
                Send(connection, reply);
                return;
            }
            table.AddViewer(connection);
            Send(connection, table.ConnectMessage(user));
        }

        private void SendOnlineUsers()
        {
            int count = OnlineCount;
            foreach (Account account in accounts.Values)
            {
                if (account.Online)
                {
                    NetOutgoingMessage msg = Create(MessageType.OnlineUsers);
                    msg.Write(count);
                    SendToUser(account, msg);
                }
            }
        }

        internal int OnlineCount
        {
            get { return accounts.Values.Count(a => a.Online); }
        }

        internal int NextHandId()
        {
            return ++lastHandId;
        }

        internal NetOutgoingMessage Create(MessageType type)
        {
            NetOutgoingMessage msg = server.CreateMessage();
            msg.Write((byte)type);
            return msg;
        }

        internal void Send(NetConnection connection, NetOutgoingMessage msg)
        {
            if (connection.Status == NetConnectionStatus.Connected)
            {
                server.SendMessage(msg, connection, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        internal void SendToUser(Account user, NetOutgoingMessage msg)
        {
            foreach (NetConnection connection in user.Connections)
            {
                Send(connection, msg);
            }
        }

        private void SendEncrypted(NetConnection connection, NetOutgoingMessage msg)
        {
            msg.Encrypt(new NetTripleDESEncryption(server, settings.EncryptionKey));
            if (connection.Status == NetConnectionStatus.Connected)
            {
                server.SendMessage(msg, connection, NetDeliveryMethod.ReliableOrdered, encryptionChannel);
            }
        }
    }
}
