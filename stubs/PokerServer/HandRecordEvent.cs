// Part of the stand-in for the game server: one timed line of a hand's history.

using System;

namespace PokerServer
{
    internal class HandRecordEvent
    {
        public string Issuer;
        public string Text;
        public DateTime Time;
    }
}
