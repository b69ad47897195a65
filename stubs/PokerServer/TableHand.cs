// Part of the stand-in for the game server: the hand engine of a table (blinds, turns, streets, showdown).

using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;

namespace PokerServer
{
    internal partial class Table
    {
        // What the client animates: bets swept into the pot, a street's cards dealt 0.75 s after it.
        private const double sweepSeconds = 0.5;
        private const double streetSeconds = 1;
        private const double margin = 0.25;

        // ---- timers ----

        public void Tick(DateTime now)
        {
            if (step != null && now >= stepAt)
            {
                Action next = step;
                step = null;
                next();
            }

            if (hand != null && hand.Acting >= 0 && now >= hand.TurnDeadline)
            {
                HandPlayer player = hand.Players[hand.Acting];
                Act(player, hand.Acting, hand.HighestBet - player.Bet < 0.005 ? PacketTypes.CHECK : PacketTypes.FOLD, 0);
            }

            foreach (Seat seat in seats.ToList())
            {
                if (seat != null && seat.OutOfChipsDeadline.HasValue && now >= seat.OutOfChipsDeadline.Value)
                {
                    seat.OutOfChipsDeadline = null;
                    if (seat.Chips < BigBlind - 0.001 && seats[seat.Index] == seat)
                    {
                        NetOutgoingMessage expired = Create(MessageType.BuyinTimerExpired);
                        SendToUser(seat.User, expired);
                        StandUp(seat);
                    }
                }
            }

            if (hand == null && nextHandAt.HasValue && now >= nextHandAt.Value)
            {
                nextHandAt = null;
                if (CanStart())
                {
                    StartHand();
                }
                else
                {
                    SendWaiting();
                }
            }
        }

        private bool CanPlay(Seat seat)
        {
            return seat != null && seat.Chips > 0.005 && !seat.SittingOut;
        }

        private bool CanStart()
        {
            return seats.Count(CanPlay) >= 2;
        }

        // Called when seats or options change between hands.
        private void ScheduleHand()
        {
            if (hand != null)
            {
                return;
            }
            if (CanStart())
            {
                if (!nextHandAt.HasValue)
                {
                    nextHandAt = DateTime.UtcNow.AddSeconds(Settings.PauseBetweenHands);
                }
            }
            else
            {
                nextHandAt = null;
                SendWaiting();
            }
        }

        private void SendWaiting()
        {
            NetOutgoingMessage msg = Create(MessageType.WaitingForPlayers);
            msg.Write((byte)Size);
            for (int i = 0; i < Size; i++)
            {
                msg.Write(seats[i] != null && seats[i].SittingOut);
            }
            SendToViewers(msg);
            // The client's reset hides the stacks; the sync shows them again.
            SendSync();
        }

        private void SendSync()
        {
            List<Seat> seated = seats.Where(s => s != null).ToList();
            NetOutgoingMessage sync = Create(MessageType.TableSync);
            sync.Write(seated.Count);
            foreach (Seat seat in seated)
            {
                sync.Write((byte)seat.Index);
                sync.Write(seat.User.Name);
                sync.Write(seat.Chips);
            }
            SendToViewers(sync);
        }

        private void After(double seconds, Action next)
        {
            step = next;
            stepAt = DateTime.UtcNow.AddSeconds(seconds);
        }

        // The first index after 'from' (going round) that is in the set.
        private int NextIn(int from, ICollection<int> set)
        {
            for (int k = 1; k <= Size; k++)
            {
                int i = ((from + k) % Size + Size) % Size;
                if (set.Contains(i))
                {
                    return i;
                }
            }
            return -1;
        }

        // ---- starting a hand ----

        private void StartHand()
        {
            List<int> candidates = Enumerable.Range(0, Size).Where(i => CanPlay(seats[i])).ToList();
            if (candidates.Count < 2)
            {
                SendWaiting();
                return;
            }
            List<int> regular = candidates.Where(i => !seats[i].WaitingForBigBlind).ToList();
            if (regular.Count <= 2)
            {
                // Too few to keep anyone waiting for the big blind.
                foreach (int i in candidates)
                {
                    seats[i].WaitingForBigBlind = false;
                }
                regular = candidates;
            }

            int dealer = NextIn(lastDealer, regular);
            HashSet<int> dealt = new HashSet<int>(regular);
            foreach (int i in candidates.Where(i => seats[i].WaitingForBigBlind && seats[i].PostBigBlind))
            {
                dealt.Add(i);
            }

            int smallBlind;
            int bigBlind;
            if (dealt.Count == 2)
            {
                smallBlind = dealer;
                bigBlind = NextIn(dealer, dealt);
            }
            else
            {
                smallBlind = NextIn(dealer, regular);
                bigBlind = NextIn(smallBlind, candidates);
                if (bigBlind == dealer)
                {
                    bigBlind = NextIn(smallBlind, dealt);
                }
                dealt.Add(bigBlind);
            }
            seats[bigBlind].WaitingForBigBlind = false;

            hand = new Hand
            {
                Id = server.NextHandId(),
                Players = new HandPlayer[Size],
                Dealer = dealer,
                SmallBlindSeat = smallBlind,
                BigBlindSeat = bigBlind
            };
            hand.Record = new HandRecord { Id = hand.Id, Date = DateTime.Now };
            lastHandId = hand.Id;
            lastDealer = dealer;
            nextHandAt = null;

            double[] defaultBets = new double[Size];
            foreach (int i in dealt.OrderBy(i => i))
            {
                Seat seat = seats[i];
                HandPlayer player = new HandPlayer { Seat = seat, Name = seat.User.Name };
                player.Cards = hand.Deck.Draw(CardsPerPlayer);
                hand.Players[i] = player;
                if (seat.WaitingForBigBlind)
                {
                    // Chose to post: a big blind now instead of waiting for it.
                    seat.WaitingForBigBlind = false;
                    defaultBets[i] = Put(player, BigBlind);
                    RecordEvent(player.Name, "posts big blind (" + Amount(defaultBets[i]) + ")");
                }
            }

            NetOutgoingMessage start = Create(MessageType.StartRound);
            start.Write((byte)dealer);
            start.Write((byte)smallBlind);
            start.Write((byte)bigBlind);
            start.Write((byte)NextIn(smallBlind, dealt));
            start.Write(hand.Id);
            start.Write((byte)Size);
            for (int i = 0; i < Size; i++)
            {
                Seat seat = seats[i];
                start.Write(seat != null);
                start.Write(seat != null && seat.SittingOut);
                start.Write(seat != null && !seat.SittingOut && hand.Players[i] == null);
                start.Write(defaultBets[i]);
                start.Write(seat != null ? seat.Chips : 0.0);
            }

            HandPlayer small = hand.Players[smallBlind];
            HandPlayer big = hand.Players[bigBlind];
            RecordEvent(small.Name, "posts small blind (" + Amount(Put(small, SmallBlind)) + ")");
            RecordEvent(big.Name, "posts big blind (" + Amount(Put(big, BigBlind)) + ")");
            hand.HighestBet = hand.Players.Where(p => p != null).Max(p => p.Bet);
            hand.ValidRaise = 0;

            SendToViewers(start);
            foreach (HandPlayer player in hand.Players.Where(p => p != null))
            {
                SendToUser(player.Seat.User, CardsMessage(player));
            }

            int first = NextToAct(bigBlind);
            if (first >= 0)
            {
                StartTurn(first);
            }
            else
            {
                EndStreet();
            }
        }

        private NetOutgoingMessage CardsMessage(HandPlayer player)
        {
            NetOutgoingMessage msg = Create(MessageType.Cards);
            msg.Write(hand.Id);
            msg.Write((byte)Rules);
            msg.Write((byte)player.Seat.Index);
            msg.Write(true);
            WriteCards(msg, player.Cards, false);
            return msg;
        }

        // Moves up to 'amount' from the seat's chips into its bet; returns what was moved.
        private double Put(HandPlayer player, double amount)
        {
            amount = Round(Math.Min(amount, player.Seat.Chips));
            player.Seat.Chips = Round(player.Seat.Chips - amount);
            player.Bet = Round(player.Bet + amount);
            if (player.Seat.Chips < 0.005)
            {
                player.AllInFlag = true;
            }
            return amount;
        }

        // ---- turns ----

        private int NextToAct(int from)
        {
            List<HandPlayer> open = hand.Players.Where(p => p != null && !p.Folded && !p.AllIn).ToList();
            for (int k = 1; k <= Size; k++)
            {
                int i = (from + k) % Size;
                HandPlayer player = hand.Players[i];
                if (player == null || player.Folded || player.AllIn)
                {
                    continue;
                }
                bool behind = player.Bet < hand.HighestBet - 0.005;
                // Alone with chips and nothing to call: there is no one left to bet against.
                if (open.Count == 1 && !behind)
                {
                    continue;
                }
                if (!player.Acted || behind)
                {
                    return i;
                }
            }
            return -1;
        }

        private void StartTurn(int index)
        {
            HandPlayer player = hand.Players[index];
            Seat seat = player.Seat;
            hand.Acting = index;

            if (seat.FoldCheck)
            {
                seat.FoldCheck = false;
                NetOutgoingMessage cleared = Create(MessageType.FoldCheckToggle);
                cleared.Write(false);
                SendToUser(seat.User, cleared);
                Act(player, index, hand.HighestBet - player.Bet < 0.005 ? PacketTypes.CHECK : PacketTypes.FOLD, 0);
                return;
            }

            hand.TurnDeadline = DateTime.UtcNow.AddSeconds(Settings.DecisionTime);
            SendToViewers(DecisionTimerMessage(seat));
            SendToUser(seat.User, ActionRequestMessage(player));
        }

        private NetOutgoingMessage DecisionTimerMessage(Seat seat)
        {
            double left = Math.Max(0, (hand.TurnDeadline - DateTime.UtcNow).TotalSeconds);
            NetOutgoingMessage msg = Create(MessageType.DecisionTimer);
            msg.Write(seat.Index);
            msg.Write((int)Math.Ceiling(left));
            msg.Write(seat.Timebank);
            msg.Write(!seat.User.Online);
            return msg;
        }

        // The pot plus every bet on the table plus the amount to call: the pot-limit cap.
        private double TotalPot(HandPlayer player)
        {
            double toCall = Math.Max(0, hand.HighestBet - player.Bet);
            return Round(hand.Players.Where(p => p != null).Sum(p => p.Committed + p.Bet) + toCall);
        }

        private bool CanRaise(HandPlayer player)
        {
            double toCall = Math.Max(0, hand.HighestBet - player.Bet);
            bool othersOpen = hand.Players.Any(p => p != null && p != player && !p.Folded && !p.AllIn);
            return player.Seat.Chips > toCall + 0.005 && othersOpen;
        }

        private NetOutgoingMessage ActionRequestMessage(HandPlayer player)
        {
            double toCall = Math.Max(0, hand.HighestBet - player.Bet);
            bool free = toCall < 0.005;
            bool raise = CanRaise(player);

            NetOutgoingMessage msg = Create(MessageType.ActionRequest);
            msg.Write(true);
            msg.Write(free);
            msg.Write(!free);
            msg.Write(raise && hand.HighestBet > 0.005);
            msg.Write(raise && hand.HighestBet <= 0.005);
            msg.Write(!free && player.Seat.Chips <= toCall + 0.005);
            msg.Write(TotalPot(player));
            msg.Write(hand.HighestBet);
            msg.Write(hand.ValidRaise);
            msg.Write(player.Seat.Timebank);
            return msg;
        }

        private void PlayerAction(Account user, PacketTypes action, int handId, double extra)
        {
            Seat seat = SeatOf(user);
            if (hand == null || hand.Id != handId || seat == null || hand.Acting != seat.Index)
            {
                return;
            }
            HandPlayer player = hand.Players[seat.Index];
            if (player == null || player.Seat != seat || player.Folded)
            {
                return;
            }
            Act(player, seat.Index, action, extra);
        }

        private void Act(HandPlayer player, int index, PacketTypes action, double extra)
        {
            double toCall = Round(Math.Max(0, hand.HighestBet - player.Bet));
            if (action == PacketTypes.CHECK && toCall > 0.005)
            {
                return;
            }
            if (action == PacketTypes.CALL && toCall <= 0.005)
            {
                action = PacketTypes.CHECK;
            }
            if ((action == PacketTypes.RAISE || action == PacketTypes.BET) && !CanRaise(player))
            {
                action = toCall > 0.005 ? PacketTypes.CALL : PacketTypes.CHECK;
            }

            hand.Acting = -1;
            switch (action)
            {
                case PacketTypes.FOLD:
                    Fold(player, index);
                    AfterFold(index, true);
                    return;

                case PacketTypes.CHECK:
                    NetOutgoingMessage check = Create(MessageType.Check);
                    check.Write(hand.Id);
                    check.Write((byte)index);
                    SendToViewers(check);
                    RecordEvent(player.Name, "checks");
                    break;

                case PacketTypes.CALL:
                    Call(player, index, toCall);
                    break;

                default:
                    double all = Round(player.Bet + player.Seat.Chips);
                    double minTo = Math.Max(hand.HighestBet * 2 - hand.ValidRaise, BigBlind);
                    double maxTo = Limit == Limit.PotLimit ? Math.Max(minTo, TotalPot(player)) : all;
                    double total = Round(Math.Min(Math.Max(player.Bet + extra, minTo), maxTo));
                    if (total >= all - 0.005 || all < minTo)
                    {
                        total = all;
                    }
                    if (total <= hand.HighestBet + 0.005)
                    {
                        Call(player, index, toCall);
                        break;
                    }
                    bool isBet = hand.HighestBet <= 0.005;
                    Put(player, total - player.Bet);
                    hand.ValidRaise = hand.HighestBet;
                    hand.HighestBet = player.Bet;
                    foreach (HandPlayer other in hand.Players.Where(p => p != null && p != player))
                    {
                        other.Acted = false;
                    }

                    NetOutgoingMessage raise = Create(isBet ? MessageType.Bet : MessageType.Raise);
                    raise.Write(hand.Id);
                    raise.Write((byte)index);
                    raise.Write(player.Bet);
                    raise.Write(player.Seat.Chips);
                    if (isBet)
                    {
                        raise.Write(hand.HighestBet);
                    }
                    SendToViewers(raise);
                    RecordEvent(player.Name, (isBet ? "bets (" : "raises to (") + Amount(player.Bet) + ")");
                    break;
            }
            player.Acted = true;
            Advance(index);
        }

        private void Call(HandPlayer player, int index, double toCall)
        {
            Put(player, toCall);
            NetOutgoingMessage call = Create(MessageType.Call);
            call.Write(hand.Id);
            call.Write((byte)index);
            call.Write(player.Bet);
            call.Write(player.Seat.Chips);
            SendToViewers(call);
            RecordEvent(player.Name, "calls (" + Amount(player.Bet) + ")");
        }

        private void Fold(HandPlayer player, int index)
        {
            player.Folded = true;
            NetOutgoingMessage fold = Create(MessageType.Fold);
            fold.Write(hand.Id);
            fold.Write((byte)index);
            SendToViewers(fold);
            RecordEvent(player.Name, "folds");
        }

        private void AfterFold(int index, bool wasActing)
        {
            if (hand == null || hand.State == TableState.Showdown)
            {
                return;
            }
            if (wasActing)
            {
                hand.Acting = -1;
                Advance(index);
            }
            else if (hand.Players.Count(p => p != null && !p.Folded) == 1)
            {
                HandPlayer winner = hand.Players.First(p => p != null && !p.Folded);
                WinUncontested(winner, Array.IndexOf(hand.Players, winner));
            }
        }

        private void Advance(int from)
        {
            List<HandPlayer> left = hand.Players.Where(p => p != null && !p.Folded).ToList();
            if (left.Count == 1)
            {
                WinUncontested(left[0], Array.IndexOf(hand.Players, left[0]));
                return;
            }
            int next = NextToAct(from);
            if (next >= 0)
            {
                StartTurn(next);
            }
            else
            {
                EndStreet();
            }
        }

        // ---- streets ----

        // An unmatched part of the highest bet goes back to its owner.
        private void ReturnUncalled()
        {
            List<HandPlayer> all = hand.Players.Where(p => p != null).OrderByDescending(p => p.Bet).ToList();
            if (all.Count < 2 || all[0].Folded)
            {
                return;
            }
            double extra = Round(all[0].Bet - all[1].Bet);
            if (extra > 0.005)
            {
                all[0].Bet = Round(all[0].Bet - extra);
                all[0].Seat.Chips = Round(all[0].Seat.Chips + extra);
                all[0].AllInFlag = false;
            }
        }

        private void Sweep()
        {
            foreach (HandPlayer player in hand.Players.Where(p => p != null))
            {
                player.Committed = Round(player.Committed + player.Bet);
                player.Bet = 0;
                player.Acted = false;
            }
            hand.HighestBet = 0;
            hand.ValidRaise = 0;
        }

        private void EndStreet()
        {
            ReturnUncalled();
            Sweep();

            int open = hand.Players.Count(p => p != null && !p.Folded && !p.AllIn);
            if (hand.State == TableState.River || open <= 1)
            {
                Showdown();
                return;
            }

            MessageType street;
            List<Card> cards;
            if (hand.State == TableState.PreFlop)
            {
                hand.State = TableState.Flop;
                street = MessageType.Flop;
                cards = hand.Deck.Draw(3);
            }
            else if (hand.State == TableState.Flop)
            {
                hand.State = TableState.Turn;
                street = MessageType.Turn;
                cards = hand.Deck.Draw(1);
            }
            else
            {
                hand.State = TableState.River;
                street = MessageType.River;
                cards = hand.Deck.Draw(1);
            }
            hand.Board.AddRange(cards);

            NetOutgoingMessage msg = Create(street);
            msg.Write(hand.Id);
            WritePots(msg, Pots(false));
            WriteCards(msg, cards, false);
            SendToViewers(msg);
            RecordEvent("Dealer", "deals the " + street.ToString().ToLower() + ": " + string.Join(" ", cards.Select(Deck.Name)));
            After(streetSeconds, BeginStreet);
        }

        private void BeginStreet()
        {
            int first = NextToAct(hand.Dealer);
            if (first >= 0)
            {
                StartTurn(first);
            }
            else
            {
                EndStreet();
            }
        }

        // Main and side pots from what each player put in (this street's bets too when asked).
        private List<Pot> Pots(bool withBets)
        {
            List<Pot> pots = new List<Pot>();
            List<int> indexes = Enumerable.Range(0, Size).Where(i => hand.Players[i] != null).ToList();
            Func<int, double> put = i => hand.Players[i].Committed + (withBets ? hand.Players[i].Bet : 0);

            List<double> levels = indexes.Where(i => hand.Players[i].AllIn).Select(put).ToList();
            levels.Add(indexes.Count > 0 ? indexes.Max(put) : 0);
            double previous = 0;
            foreach (double level in levels.Where(l => l > 0.005).Distinct().OrderBy(l => l))
            {
                double amount = Round(indexes.Sum(i => Math.Min(put(i), level) - Math.Min(put(i), previous)));
                List<int> eligible = indexes.Where(i => !hand.Players[i].Folded && put(i) >= level - 0.005).ToList();
                previous = level;
                if (amount <= 0.005)
                {
                    continue;
                }
                Pot last = pots.LastOrDefault();
                if (last != null && (eligible.Count == 0 || last.Eligible.SequenceEqual(eligible)))
                {
                    last.Amount = Round(last.Amount + amount);
                }
                else
                {
                    pots.Add(new Pot { Amount = amount, Eligible = eligible });
                }
            }
            for (int i = 0; i < pots.Count; i++)
            {
                pots[i].Name = i == 0 ? "Main pot" : "Side pot " + i;
            }
            return pots;
        }

        // ---- end of a hand ----

        private void WinUncontested(HandPlayer winner, int index)
        {
            hand.Acting = -1;
            // The bettor gets back what nobody called before the pot is awarded.
            ReturnUncalled();
            SendSync();
            Sweep();
            double total = Round(hand.Players.Where(p => p != null).Sum(p => p.Committed));
            winner.Seat.Chips = Round(winner.Seat.Chips + total);

            NetOutgoingMessage msg = Create(MessageType.PotDistribution);
            msg.Write(1);
            msg.Write("Main pot");
            msg.Write(total);
            msg.Write(total);
            msg.Write(true);
            msg.Write((byte)1);
            msg.Write((byte)0);
            msg.Write(1);
            msg.Write(index);
            msg.Write(total);
            msg.Write(false);
            msg.Write(winner.Seat.Chips);
            msg.Write(winner.Name.ToUpper() + " wins " + Amount(total));
            SendToViewers(msg);
            RecordEvent(winner.Name, "wins " + Amount(total));
            AfterDistribution(1, FinishHand);
        }

        private void Showdown()
        {
            hand.State = TableState.Showdown;
            hand.Acting = -1;
            List<Pot> pots = Pots(false);
            List<int> inHand = Enumerable.Range(0, Size).Where(i => hand.Players[i] != null && !hand.Players[i].Folded).ToList();
            int runOut = 5 - hand.Board.Count;
            bool twice = runOut > 0 && inHand.Count >= 2 && inHand.All(i => hand.Players[i].Seat.RunItTwice);

            List<Card> firstRest = hand.Deck.Draw(runOut);
            List<Card> secondRest = twice ? hand.Deck.Draw(runOut) : null;

            // Each board wins half of every pot.
            List<Pot> firstHalves = pots;
            List<Pot> secondHalves = null;
            if (twice)
            {
                firstHalves = pots.Select(p => new Pot { Name = p.Name, Amount = Round(p.Amount / 2), Eligible = p.Eligible }).ToList();
                secondHalves = pots.Select((p, k) => new Pot { Name = p.Name, Amount = Round(p.Amount - firstHalves[k].Amount), Eligible = p.Eligible }).ToList();
            }

            NetOutgoingMessage prep = Create(MessageType.ShowdownPrep);
            prep.Write(firstHalves.Count);
            foreach (Pot pot in firstHalves)
            {
                prep.Write(pot.Name);
                prep.Write(pot.Amount);
            }
            prep.Write(Round(pots.Sum(p => p.Amount)));
            prep.Write(twice);
            prep.Write((byte)inHand.Count);
            foreach (int i in inHand)
            {
                prep.Write((byte)i);
                prep.Write(hand.Players[i].Seat.Chips);
            }
            SendToViewers(prep);

            // Run twice, the client deals this message's run-out on the second board.
            NetOutgoingMessage showdown = Create(MessageType.Showdown);
            showdown.Write(hand.Id);
            showdown.Write((byte)Rules);
            showdown.Write((byte)inHand.Count);
            showdown.Write((byte)CardsPerPlayer);
            foreach (int i in inHand)
            {
                showdown.Write((byte)i);
                WriteCards(showdown, hand.Players[i].Cards, false);
                hand.Players[i].Shown = true;
            }
            showdown.Write(twice);
            showdown.Write(!twice);
            showdown.Write(hand.Board.Count);
            WriteCards(showdown, twice ? secondRest : firstRest, false);
            SendToViewers(showdown);

            if (twice)
            {
                // The first board's run-out, then the second's: the client reads both.
                NetOutgoingMessage result = Create(MessageType.RunItTwiceResult);
                result.Write((byte)CardsPerPlayer);
                result.Write((byte)inHand.Count);
                foreach (int i in inHand)
                {
                    result.Write((byte)i);
                    WriteCards(result, hand.Players[i].Cards, false);
                }
                WriteCards(result, firstRest.Concat(secondRest), false);
                SendToViewers(result);
                hand.SecondBoard = hand.Board.Concat(secondRest).ToList();
            }

            hand.Board.AddRange(firstRest);
            RecordBoard();
            foreach (int i in inHand)
            {
                HandPlayer player = hand.Players[i];
                hand.Record.Shown.Add(new HandRecordShown
                {
                    PlayerName = player.Name,
                    Cards = string.Join(" ", player.Cards.Select(Deck.Name)),
                    Description = "shows at showdown"
                });
            }

            // The client shows the pots after the sweep and deals a run-out one card a second.
            Action finish = FinishHand;
            if (twice)
            {
                finish = () => Distribute(secondHalves, FinishHand);
            }
            After(Math.Max(sweepSeconds, runOut - 0.5) + margin, () => Distribute(firstHalves, finish));
        }

        private void RecordBoard()
        {
            hand.Record.Board = hand.Board.ToList();
            hand.Record.SecondBoard = hand.SecondBoard;
            RecordEvent("Dealer", "board: " + string.Join(" ", hand.Board.Select(Deck.Name))
                + (hand.SecondBoard != null ? " / second board: " + string.Join(" ", hand.SecondBoard.Select(Deck.Name)) : ""));
        }

        // Splits each pot evenly between the players still in it (cents; the rest to the first).
        private void Distribute(List<Pot> pots, Action next)
        {
            SortedDictionary<int, double> won = new SortedDictionary<int, double>();
            foreach (Pot pot in pots)
            {
                List<int> winners = pot.Eligible.Where(i => !hand.Players[i].Folded).ToList();
                if (winners.Count == 0)
                {
                    continue;
                }
                double share = Math.Floor(pot.Amount * 100 / winners.Count + 1e-6) / 100;
                double rest = Round(pot.Amount - share * winners.Count);
                for (int k = 0; k < winners.Count; k++)
                {
                    double amount = Round(share + (k == 0 ? rest : 0));
                    double before;
                    won.TryGetValue(winners[k], out before);
                    won[winners[k]] = Round(before + amount);
                }
            }

            NetOutgoingMessage msg = Create(MessageType.PotDistribution);
            WritePots(msg, pots);
            msg.Write(false);
            msg.Write((byte)won.Count);
            msg.Write((byte)0);
            msg.Write(won.Count);
            foreach (KeyValuePair<int, double> award in won)
            {
                Seat seat = hand.Players[award.Key].Seat;
                seat.Chips = Round(seat.Chips + award.Value);
                msg.Write(award.Key);
                msg.Write(award.Value);
                msg.Write(false);
                msg.Write(seat.Chips);
            }
            foreach (KeyValuePair<int, double> award in won)
            {
                HandPlayer player = hand.Players[award.Key];
                msg.Write(player.Name.ToUpper() + " wins " + Amount(award.Value));
                RecordEvent(player.Name, "wins " + Amount(award.Value));
            }
            SendToViewers(msg);
            AfterDistribution(won.Count, next);
        }

        // The client moves each award to its seat in 1.2 s, each 0.3 s after the one before.
        private void AfterDistribution(int awards, Action next)
        {
            After(1.2 + 0.3 * (awards - 1) + margin, next);
        }

        private void FinishHand()
        {
            Hand done = hand;
            hand.State = TableState.Showdown;
            hand.Acting = -1;
            if (done.Record.Board.Count == 0 && done.Board.Count > 0)
            {
                RecordBoard();
            }

            // Show-hand players whose cards were not turned up at the showdown.
            for (int i = 0; i < Size; i++)
            {
                HandPlayer player = done.Players[i];
                if (player != null && !player.Shown && player.Seat.ShowHand && seats[i] == player.Seat)
                {
                    NetOutgoingMessage show = Create(MessageType.ShowCards);
                    show.Write((byte)i);
                    show.Write((byte)player.Cards.Count);
                    WriteCards(show, player.Cards, false);
                    SendToViewers(show);
                    done.Record.Shown.Add(new HandRecordShown
                    {
                        PlayerName = player.Name,
                        Cards = string.Join(" ", player.Cards.Select(Deck.Name)),
                        Description = "shows the hand"
                    });
                }
            }
            AddHistory(done.Record);
            hand = null;

            List<Seat> seated = seats.Where(s => s != null).ToList();
            SendSync();

            foreach (Seat seat in seated)
            {
                if (seat.FoldCheck)
                {
                    seat.FoldCheck = false;
                    NetOutgoingMessage cleared = Create(MessageType.FoldCheckToggle);
                    cleared.Write(false);
                    SendToUser(seat.User, cleared);
                }
                if (seat.Chips < BigBlind - 0.001 && !seat.OutOfChipsDeadline.HasValue)
                {
                    seat.OutOfChipsDeadline = DateTime.UtcNow.AddSeconds(Settings.BuyinTimer);
                    SendToUser(seat.User, Create(MessageType.OutOfChips));
                }
            }

            nextHandAt = DateTime.UtcNow.AddSeconds(Settings.PauseBetweenHands);
        }
    }
}
