// Part of the stand-in for the game server: the chips a user left a table with, for the rathole rule.

using System;

namespace PokerServer
{
    internal class RatRecord
    {
        public double Chips;
        public DateTime LeftAt;
    }
}
