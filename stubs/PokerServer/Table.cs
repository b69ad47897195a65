// Part of the stand-in for the game server: a table with its seats, viewers and requests.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lidgren.Network;

namespace PokerServer
{
    internal partial class Table
    {
        private const int historySize = 10;

        private readonly GameServer server;
        private readonly Seat[] seats;
        private readonly List<NetConnection> viewers = new List<NetConnection>();
        private readonly List<HandRecord> history = new List<HandRecord>();
        private Hand hand;
        private int lastHandId;
        private int lastDealer = -1;
        private DateTime? nextHandAt;

        // The next step of the hand, run when the client's animations of the last one are done.
        private Action step;
        private DateTime stepAt;

        public Table(GameServer server, int id, string name, int size, Rules rules, Limit limit,
            double smallBlind, double bigBlind, double minBuyin, double maxBuyin, string password)
        {
            this.server = server;
            Id = id;
            Name = name;
            Size = size;
            Rules = rules;
            Limit = limit;
            SmallBlind = smallBlind;
            BigBlind = bigBlind;
            MinBuyin = minBuyin;
            MaxBuyin = maxBuyin;
            Password = password;
            seats = new Seat[size];
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Size { get; private set; }
        public Rules Rules { get; private set; }
        public Limit Limit { get; private set; }
        public double SmallBlind { get; private set; }
        public double BigBlind { get; private set; }
        public double MinBuyin { get; private set; }
        public double MaxBuyin { get; private set; }
        public string Password { get; private set; }

        public int SeatedCount
        {
            get { return seats.Count(s => s != null); }
        }

        private ServerSettings Settings
        {
            get { return server.Settings; }
        }

        private TableState State
        {
            get { return hand == null ? TableState.Pause : hand.State; }
        }

        private int CardsPerPlayer
        {
            get { return Rules == Rules.Omaha5 ? 5 : Rules == Rules.Omaha4 ? 4 : 2; }
        }

        internal static double Round(double value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        internal static string Amount(double value)
        {
            return Round(value).ToString(CultureInfo.InvariantCulture);
        }

        // ---- viewers and sending ----

        public void AddViewer(NetConnection connection)
        {
            if (!viewers.Contains(connection))
            {
                viewers.Add(connection);
            }
        }

        public void RemoveViewer(NetConnection connection)
        {
            viewers.Remove(connection);
        }

        private NetOutgoingMessage Create(MessageType type)
        {
            NetOutgoingMessage msg = server.Create(type);
            msg.Write(Id);
            return msg;
        }

        private void SendToViewers(NetOutgoingMessage msg)
        {
            foreach (NetConnection connection in viewers.ToList())
            {
                server.Send(connection, msg);
            }
        }

        // To every viewer but the connections of one user.
        private void SendToOthers(NetOutgoingMessage msg, Account user)
        {
            foreach (NetConnection connection in viewers.ToList())
            {
                if (connection.Tag != user)
                {
                    server.Send(connection, msg);
                }
            }
        }

        private void SendToUser(Account user, NetOutgoingMessage msg)
        {
            server.SendToUser(user, msg);
        }

        private static void WriteCards(NetOutgoingMessage msg, IEnumerable<Card> cards, bool positions)
        {
            foreach (Card card in cards)
            {
                msg.Write((byte)card.Value);
                msg.Write((byte)card.Suit);
                if (positions)
                {
                    msg.Write((byte)card.Position);
                }
            }
        }

        private static void WritePots(NetOutgoingMessage msg, List<Pot> pots)
        {
            msg.Write(pots.Count);
            foreach (Pot pot in pots)
            {
                msg.Write(pot.Name);
                msg.Write(pot.Amount);
            }
            msg.Write(Round(pots.Sum(p => p.Amount)));
        }

        public void SendShutdown(string text)
        {
            NetOutgoingMessage msg = Create(MessageType.ServerShutdown);
            msg.Write(text);
            SendToViewers(msg);
        }

        private Seat SeatOf(Account user)
        {
            return seats.FirstOrDefault(s => s != null && s.User == user);
        }

        public bool HasSeat(Account user)
        {
            return SeatOf(user) != null;
        }

        // The hand player of a seat when that seat is still in the running hand.
        private HandPlayer InHand(Seat seat)
        {
            if (hand == null || seat == null)
            {
                return null;
            }
            HandPlayer player = hand.Players[seat.Index];
            return player != null && player.Seat == seat && !player.Folded ? player : null;
        }

        // ---- connection changes of seated users ----

        public void UserConnection(Account user, bool online)
        {
            foreach (Seat seat in seats)
            {
                if (seat != null && seat.User == user)
                {
                    NetOutgoingMessage msg = Create(MessageType.BadConnection);
                    msg.Write((byte)seat.Index);
                    msg.Write(!online);
                    SendToViewers(msg);
                    // The others paused its countdown: back, it shows the time the turn has left.
                    if (online && hand != null && hand.Acting == seat.Index)
                    {
                        SendToViewers(DecisionTimerMessage(seat));
                    }
                }
            }
        }

        // ---- requests ----

        public void HandleRequest(MessageType type, NetIncomingMessage msg, NetConnection connection, Account user)
        {
            switch (type)
            {
                case MessageType.BuyinToTable:
                    byte seatIndex = msg.ReadByte();
                    Buyin(user, seatIndex, msg.ReadDouble());
                    break;

                case MessageType.ExitTable:
                    Exit(connection, user, msg.ReadBoolean());
                    break;

                case MessageType.ChatMessage:
                    Chat(connection, user, msg.ReadString());
                    break;

                case MessageType.TipDealer:
                    Tip(user);
                    break;

                case MessageType.RefillChipsRequest:
                    Refill(user, msg.ReadDouble());
                    break;

                case (MessageType)PacketTypes.FOLD:
                case (MessageType)PacketTypes.CHECK:
                case (MessageType)PacketTypes.CALL:
                    PlayerAction(user, (PacketTypes)type, msg.ReadInt32(), 0);
                    break;

                case (MessageType)PacketTypes.RAISE:
                case (MessageType)PacketTypes.BET:
                    int handId = msg.ReadInt32();
                    PlayerAction(user, (PacketTypes)type, handId, msg.ReadDouble());
                    break;

                case (MessageType)PacketTypes.TIMEBANK:
                    UseTimebank(user);
                    break;

                case (MessageType)PacketTypes.POLLHANDID:
                    NetOutgoingMessage poll = Create(MessageType.PollHandID);
                    poll.Write(lastHandId);
                    server.Send(connection, poll);
                    break;

                case (MessageType)PacketTypes.RESYNC:
                    Resync(connection, user);
                    break;

                case (MessageType)PacketTypes.TOGGLERIT:
                case (MessageType)PacketTypes.SITOUT:
                case (MessageType)PacketTypes.TOGGLESHOWHAND:
                case (MessageType)PacketTypes.TOGGLEPOSTBB:
                case (MessageType)PacketTypes.TOGGLEFOLDCHECK:
                    SetOption(user, (PacketTypes)type, msg.ReadBoolean());
                    break;

                case (MessageType)PacketTypes.REQUESTTABLEHANDHISTORY:
                    SendHistory(connection);
                    break;
            }
        }

        private void BuyinFailed(Account user, string text)
        {
            NetOutgoingMessage msg = server.Create(MessageType.BuyinToTable);
            msg.Write(false);
            msg.Write(text);
            SendToUser(user, msg);
        }

        private void Buyin(Account user, byte seatIndex, double amount)
        {
            amount = Round(amount);
            Seat own = SeatOf(user);
            if (own != null)
            {
                if (own.Index == seatIndex)
                {
                    TopUp(own, amount);
                }
                else
                {
                    BuyinFailed(user, "You are already seated at this table.");
                }
                return;
            }
            if (seatIndex >= Size)
            {
                BuyinFailed(user, "That seat does not exist.");
                return;
            }
            if (seats[seatIndex] != null)
            {
                BuyinFailed(user, "That seat is taken.");
                return;
            }

            double max = MaxBuyin;
            RatRecord rat;
            if (user.LeftTables.TryGetValue(Id, out rat))
            {
                double secondsLeft = Settings.RatTime - (DateTime.UtcNow - rat.LeftAt).TotalSeconds;
                if (secondsLeft <= 0)
                {
                    user.LeftTables.Remove(Id);
                }
                else if (amount < rat.Chips - 0.001)
                {
                    string text = "You left this table with " + Amount(rat.Chips) + " chips less than "
                        + Amount(Settings.RatTime) + " seconds ago. You must buy in with at least " + Amount(rat.Chips) + ".";
                    BuyinFailed(user, text);
                    NetOutgoingMessage info = server.Create(MessageType.RatInfo);
                    info.Write(Math.Ceiling(secondsLeft));
                    info.Write(text);
                    SendToUser(user, info);
                    return;
                }
                else
                {
                    max = Math.Max(max, rat.Chips);
                }
            }

            if (amount < MinBuyin - 0.001 || amount > max + 0.001)
            {
                BuyinFailed(user, "The buy-in must be between " + Amount(MinBuyin) + " and " + Amount(max) + ".");
                return;
            }
            if (amount > user.Credits + 0.001)
            {
                BuyinFailed(user, "You don't have enough credits.");
                return;
            }

            user.Credits = Round(user.Credits - amount);
            user.LeftTables.Remove(Id);
            Seat seat = new Seat
            {
                Index = seatIndex,
                User = user,
                Chips = amount,
                Timebank = Settings.Timebank,
                WaitingForBigBlind = hand != null
            };
            seats[seatIndex] = seat;

            NetOutgoingMessage ok = server.Create(MessageType.BuyinToTable);
            ok.Write(true);
            ok.Write(Id);
            ok.Write(seatIndex);
            ok.Write(amount);
            ok.Write("You joined the table.");
            SendToUser(user, ok);

            NetOutgoingMessage joined = Create(MessageType.UserJoinedTable);
            joined.Write(seatIndex);
            joined.Write(user.Name);
            joined.Write(amount);
            SendToOthers(joined, user);

            ScheduleHand();
        }

        // A buy-in for the seat the user holds (the out-of-chips prompt) adds chips to it.
        private void TopUp(Seat seat, double amount)
        {
            string error = RefillError(seat, amount);
            if (error != null)
            {
                BuyinFailed(seat.User, error);
                return;
            }
            AddChips(seat, amount);

            NetOutgoingMessage ok = server.Create(MessageType.BuyinToTable);
            ok.Write(true);
            ok.Write(Id);
            ok.Write((byte)seat.Index);
            ok.Write(seat.Chips);
            ok.Write("You added " + Amount(amount) + " chips.");
            SendToUser(seat.User, ok);

            NetOutgoingMessage refill = Create(MessageType.RefillChips);
            refill.Write(seat.Index);
            refill.Write(amount);
            SendToOthers(refill, seat.User);

            ScheduleHand();
        }

        private string RefillError(Seat seat, double amount)
        {
            if (amount <= 0)
            {
                return "Invalid amount.";
            }
            if (seat.Chips + amount > MaxBuyin + 0.001)
            {
                return "You can have at most " + Amount(MaxBuyin) + " chips at this table.";
            }
            if (amount > seat.User.Credits + 0.001)
            {
                return "You don't have enough credits.";
            }
            return null;
        }

        private void AddChips(Seat seat, double amount)
        {
            seat.User.Credits = Round(seat.User.Credits - amount);
            seat.Chips = Round(seat.Chips + amount);
            if (seat.Chips >= BigBlind - 0.001)
            {
                seat.OutOfChipsDeadline = null;
            }
        }

        private void Refill(Account user, double amount)
        {
            amount = Round(amount);
            Seat seat = SeatOf(user);
            string error = seat == null ? "You are not seated at this table." : RefillError(seat, amount);
            if (error != null)
            {
                NetOutgoingMessage fail = server.Create(MessageType.RefillChipsRequest);
                fail.Write(false);
                fail.Write(error);
                SendToUser(user, fail);
                return;
            }
            AddChips(seat, amount);

            NetOutgoingMessage ok = server.Create(MessageType.RefillChipsRequest);
            ok.Write(true);
            SendToUser(user, ok);

            NetOutgoingMessage refill = Create(MessageType.RefillChips);
            refill.Write(seat.Index);
            refill.Write(amount);
            SendToViewers(refill);

            ScheduleHand();
        }

        private void Exit(NetConnection connection, Account user, bool closing)
        {
            Seat seat = SeatOf(user);
            if (seat != null)
            {
                StandUp(seat);
            }
            if (closing)
            {
                viewers.Remove(connection);
                NetOutgoingMessage msg = server.Create(MessageType.ExitTable);
                msg.Write(Id);
                server.Send(connection, msg);
            }
        }

        public void StandUpUser(Account user)
        {
            Seat seat = SeatOf(user);
            if (seat != null)
            {
                StandUp(seat);
            }
        }

        // Folds the seat out of a running hand, frees it and gives its chips back as credits.
        private void StandUp(Seat seat)
        {
            HandPlayer player = InHand(seat);
            bool wasActing = player != null && hand.Acting == seat.Index;
            if (player != null)
            {
                Fold(player, seat.Index);
            }

            seats[seat.Index] = null;
            Account user = seat.User;
            user.Credits = Round(user.Credits + seat.Chips);
            if (seat.Chips > MinBuyin + 0.001)
            {
                user.LeftTables[Id] = new RatRecord { Chips = seat.Chips, LeftAt = DateTime.UtcNow };
            }
            seat.Chips = 0;

            NetOutgoingMessage left = Create(MessageType.UserLeftTable);
            left.Write((byte)seat.Index);
            left.Write(user.Name);
            SendToViewers(left);

            if (player != null)
            {
                AfterFold(seat.Index, wasActing);
            }
            ScheduleHand();
        }

        private void Chat(NetConnection connection, Account user, string text)
        {
            NetOutgoingMessage msg = Create(MessageType.ChatMessage);
            msg.Write(user.Name.ToUpper() + ": " + text);
            foreach (NetConnection viewer in viewers.ToList())
            {
                if (viewer != connection)
                {
                    server.Send(viewer, msg);
                }
            }
        }

        private void Tip(Account user)
        {
            Seat seat = SeatOf(user);
            // A seat in the hand keeps at least something behind.
            if (seat == null || seat.Chips < 1 || (InHand(seat) != null && seat.Chips < 1.005))
            {
                return;
            }
            seat.Chips = Round(seat.Chips - 1);
            NetOutgoingMessage msg = Create(MessageType.TipDealer);
            msg.Write((byte)seat.Index);
            SendToViewers(msg);
        }

        private void SetOption(Account user, PacketTypes option, bool value)
        {
            Seat seat = SeatOf(user);
            if (seat == null)
            {
                return;
            }
            switch (option)
            {
                case PacketTypes.TOGGLERIT:
                    seat.RunItTwice = value;
                    break;
                case PacketTypes.SITOUT:
                    seat.SittingOut = value;
                    break;
                case PacketTypes.TOGGLESHOWHAND:
                    seat.ShowHand = value;
                    break;
                case PacketTypes.TOGGLEPOSTBB:
                    seat.PostBigBlind = value;
                    break;
                case PacketTypes.TOGGLEFOLDCHECK:
                    seat.FoldCheck = value;
                    break;
            }
            NetOutgoingMessage reply = Create((MessageType)option);
            reply.Write(value);
            SendToUser(user, reply);

            if (option == PacketTypes.SITOUT)
            {
                ScheduleHand();
            }
            else if (option == PacketTypes.TOGGLEFOLDCHECK && value && hand != null && hand.Acting == seat.Index)
            {
                StartTurn(seat.Index);
            }
        }

        private void UseTimebank(Account user)
        {
            Seat seat = SeatOf(user);
            if (seat == null || hand == null || hand.Acting != seat.Index || seat.Timebank <= 0)
            {
                return;
            }
            hand.TurnDeadline = hand.TurnDeadline.AddSeconds(seat.Timebank);
            seat.Timebank = 0;
            NetOutgoingMessage msg = Create(MessageType.Timebank);
            msg.Write(seat.Index);
            SendToViewers(msg);
        }

        // ---- whole-table snapshots ----

        private int SnapshotDealer
        {
            get { return hand != null ? hand.Dealer : Math.Max(0, lastDealer); }
        }

        // The seat shown as acting; with nobody to act, the dealer (the client needs a seat there).
        private int SnapshotActing
        {
            get { return hand != null && hand.Acting >= 0 ? hand.Acting : SnapshotDealer; }
        }

        private bool CanPreAct(Seat seat)
        {
            HandPlayer player = InHand(seat);
            return player != null && !player.AllIn && hand.Acting != seat.Index && hand.State != TableState.Showdown;
        }

        private void WriteBets(NetOutgoingMessage msg)
        {
            msg.Write((byte)Size);
            for (int i = 0; i < Size; i++)
            {
                HandPlayer player = InHand(seats[i]);
                msg.Write(player != null ? player.Bet : 0.0);
            }
        }

        private void WriteHeldCards(NetOutgoingMessage msg, Seat seat)
        {
            HandPlayer player = InHand(seat);
            msg.Write(player != null);
            if (player != null)
            {
                msg.Write(true);
                msg.Write(false);
                msg.Write(player.Bet);
            }
        }

        private void WriteBoard(NetOutgoingMessage msg)
        {
            List<Card> board = hand != null ? hand.Board : new List<Card>();
            msg.Write(board.Count);
            WriteCards(msg, board, true);
        }

        public NetOutgoingMessage ConnectMessage(Account user)
        {
            Seat own = SeatOf(user);
            TableState state = State;
            List<Pot> pots = hand != null ? Pots(false) : new List<Pot>();

            NetOutgoingMessage msg = server.Create(MessageType.ConnectToTable);
            msg.Write(true);
            msg.Write(own != null);
            msg.Write(Id);
            msg.Write(lastHandId);
            msg.Write(server.OnlineCount);
            msg.Write(Size);
            msg.Write((byte)Rules);
            msg.Write((byte)Limit);
            msg.Write(Name);
            msg.Write(SmallBlind);
            msg.Write(BigBlind);
            msg.Write((byte)state);
            WritePots(msg, pots);
            msg.Write(MinBuyin);
            msg.Write(MaxBuyin);

            if (own != null)
            {
                msg.Write(own.RunItTwice);
                msg.Write(own.SittingOut);
                msg.Write(own.ShowHand);
                msg.Write(own.WaitingForBigBlind);
                msg.Write(own.PostBigBlind);
                msg.Write(own.FoldCheck);
                msg.Write(CanPreAct(own));
                msg.Write((byte)SnapshotDealer);
                msg.Write((byte)own.Index);
            }

            msg.Write((byte)SnapshotDealer);
            WriteBets(msg);

            List<Seat> seated = seats.Where(s => s != null).ToList();
            msg.Write(seated.Count);
            foreach (Seat seat in seated)
            {
                WriteSeat(msg, seat);
                WriteHeldCards(msg, seat);
            }

            if (state != TableState.Pause)
            {
                msg.Write((byte)SnapshotActing);
                WriteBoard(msg);
            }
            return msg;
        }

        // What both table snapshots start a seat with: index, name, bad connection, chips, sitting out.
        private static void WriteSeat(NetOutgoingMessage msg, Seat seat)
        {
            msg.Write((byte)seat.Index);
            msg.Write(seat.User.Name);
            msg.Write(!seat.User.Online);
            msg.Write(seat.Chips);
            msg.Write(seat.SittingOut);
        }

        public void Resync(NetConnection connection, Account user)
        {
            TableState state = State;
            List<Pot> pots = hand != null ? Pots(false) : new List<Pot>();

            NetOutgoingMessage msg = Create(MessageType.ResyncTable);
            msg.Write(lastHandId);
            msg.Write((byte)state);
            msg.Write(hand != null ? hand.Acting : -1);
            msg.Write(SnapshotDealer);
            WritePots(msg, pots);
            WriteBets(msg);

            List<Seat> seated = seats.Where(s => s != null).ToList();
            msg.Write(seated.Count);
            foreach (Seat seat in seated)
            {
                WriteSeat(msg, seat);
                msg.Write(seat.WaitingForBigBlind);
                msg.Write(seat.PostBigBlind);
                msg.Write(seat.FoldCheck);
                msg.Write(CanPreAct(seat));
                WriteHeldCards(msg, seat);
            }

            if (state != TableState.Pause)
            {
                msg.Write((byte)SnapshotActing);
                WriteBoard(msg);
            }
            server.Send(connection, msg);

            // The asker's own cards, the countdown of the seat to act, and the asker's turn when it is to act.
            HandPlayer player = InHand(SeatOf(user));
            if (player != null)
            {
                server.Send(connection, CardsMessage(player));
            }
            if (hand != null && hand.Acting >= 0)
            {
                server.Send(connection, DecisionTimerMessage(hand.Players[hand.Acting].Seat));
                if (player != null && hand.Acting == player.Seat.Index)
                {
                    server.Send(connection, ActionRequestMessage(player));
                }
            }
        }

        // ---- hand history ----

        private static string BoardText(HandRecord record)
        {
            if (record.Board.Count == 0)
            {
                return string.Empty;
            }
            if (record.SecondBoard == null)
            {
                return string.Join(" ", record.Board.Select(c => "[0" + Deck.Name(c) + "]"));
            }
            return string.Join(" ", record.Board.Select(c => "[1" + Deck.Name(c) + "]")
                .Concat(record.SecondBoard.Select(c => "[2" + Deck.Name(c) + "]")));
        }

        private void SendHistory(NetConnection connection)
        {
            NetOutgoingMessage msg = Create(MessageType.HandHistoryRequest);
            msg.Write(history.Count);
            foreach (HandRecord record in history)
            {
                msg.Write(record.Id);
                msg.Write(BoardText(record));
                msg.Write(record.Date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                msg.Write(record.Events.Count);
                foreach (HandRecordEvent e in record.Events)
                {
                    msg.Write(e.Issuer);
                    msg.Write(e.Text);
                    msg.Write(e.Time.ToBinary());
                }
                msg.Write(record.Shown.Count);
                foreach (HandRecordShown shown in record.Shown)
                {
                    msg.Write(shown.PlayerName);
                    msg.Write(true);
                    msg.Write(shown.Cards);
                    msg.Write(shown.Description);
                }
            }
            server.Send(connection, msg);
        }

        private void AddHistory(HandRecord record)
        {
            history.Insert(0, record);
            if (history.Count > historySize)
            {
                history.RemoveAt(history.Count - 1);
            }
        }

        private void RecordEvent(string issuer, string text)
        {
            if (hand != null)
            {
                hand.Record.Events.Add(new HandRecordEvent { Issuer = issuer, Text = text, Time = DateTime.Now });
            }
        }
    }
}
