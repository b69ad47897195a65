// Part of the stand-in for the game server: a taken seat and its options.

using System;

namespace PokerServer
{
    internal class Seat
    {
        public int Index;
        public Account User;
        public double Chips;
        public int Timebank;

        public bool SittingOut;
        public bool RunItTwice;
        public bool ShowHand;
        public bool PostBigBlind;
        public bool FoldCheck;

        // Sat down while a hand ran: waits for the big blind unless PostBigBlind is on.
        public bool WaitingForBigBlind;

        // Set when the seat went under one big blind after a hand.
        public DateTime? OutOfChipsDeadline;
    }
}
