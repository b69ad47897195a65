// Part of the stand-in for the game server: a hand shown in a hand's history.

namespace PokerServer
{
    internal class HandRecordShown
    {
        public string PlayerName;
        public string Cards;        // e.g. "ah kd"
        public string Description;
    }
}
