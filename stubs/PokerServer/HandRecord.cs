// Part of the stand-in for the game server: a finished hand as the hand history shows it.

using System;
using System.Collections.Generic;

namespace PokerServer
{
    internal class HandRecord
    {
        public long Id;
        public DateTime Date;
        public List<Card> Board = new List<Card>();
        public List<Card> SecondBoard;
        public List<HandRecordEvent> Events = new List<HandRecordEvent>();
        public List<HandRecordShown> Shown = new List<HandRecordShown>();
    }
}
