// Part of the stand-in for the game server: an account held in memory.

using System.Collections.Generic;
using Lidgren.Network;

namespace PokerServer
{
    internal class Account
    {
        public string Name;
        public string Password;
        public string Email;
        public string FirstName;
        public double Credits;

        // The live connections this user is logged in on; none means offline.
        public List<NetConnection> Connections = new List<NetConnection>();

        // Per table id: what the user left that table with, and when.
        public Dictionary<int, RatRecord> LeftTables = new Dictionary<int, RatRecord>();

        public bool Online
        {
            get { return Connections.Count > 0; }
        }
    }
}
