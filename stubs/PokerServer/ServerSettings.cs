// Part of the stand-in for the game server: the settings it starts with.

namespace PokerServer
{
    public class ServerSettings
    {
        public int Port = 15245;                     // 0 = a free port
        public string Version = "1.0.0";             // the client version it accepts (the Player's Application.version)
        public string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";  // same as Client.encryptionKey
        public double StartingCredits = 1000;
        public float DecisionTime = 15;              // seconds a player has to act
        public int Timebank = 30;                    // seconds of timebank a seat has
        public float PauseBetweenHands = 3;          // seconds
        public float BuyinTimer = 60;                // seconds an out-of-chips player has to refill
        public float RatTime = 120;                  // seconds a leaver with more than the min buy-in must bring it back
    }
}
