// Part of the stand-in for the game server: the state of a hand being played.

using System;
using System.Collections.Generic;

namespace PokerServer
{
    internal class Hand
    {
        public int Id;
        public TableState State = TableState.PreFlop;
        public HandPlayer[] Players;
        public Deck Deck = new Deck();
        public List<Card> Board = new List<Card>();
        public List<Card> SecondBoard;
        public int Dealer;
        public int SmallBlindSeat;
        public int BigBlindSeat;
        public int Acting = -1;
        public DateTime TurnDeadline;
        public double HighestBet;
        public double ValidRaise;   // the bet level before the last raise
        public HandRecord Record;
    }
}
