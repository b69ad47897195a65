// Part of the stand-in for the game server: a main or side pot.

using System.Collections.Generic;

namespace PokerServer
{
    internal class Pot
    {
        public string Name;
        public double Amount;
        public List<int> Eligible = new List<int>();   // seat indexes still in for it
    }
}
