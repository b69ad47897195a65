// Part of the stand-in for the game server: a seat's part in the running hand.

using System.Collections.Generic;

namespace PokerServer
{
    internal class HandPlayer
    {
        public Seat Seat;
        public string Name;
        public List<Card> Cards = new List<Card>();
        public bool Folded;
        public bool Acted;
        public bool Shown;
        public double Bet;        // this street
        public double Committed;  // earlier streets

        // Set when its chips ran out; a refill during the hand does not undo it.
        public bool AllInFlag;

        public bool AllIn
        {
            get { return !Folded && AllInFlag; }
        }
    }
}
