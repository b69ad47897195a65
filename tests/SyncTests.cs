/*
 * Runs a real server and client together to check that the table view recovers from drift and lost
 * connections. Each test builds a Game and seats players through helpers from the other test
 * classes. It then disturbs client state, a connection or the server, and polls with Game.Until
 * until the view matches what the server holds. Resyncs counts resync requests in the game log
 * text, so a test can show that a drift caused a request and that a settled table caused none.
 */
extern alias server;
using Lidgren.Network;
using server::PokerServer;
using Xunit;

public class SyncTests
{
    private static int Resyncs()
    {
        // Splitting on the phrase gives one more piece than it has matches. A log with two
        // requests splits into three pieces and returns 2, and a log without the phrase gives one
        // piece and 0.
        return Game.Log().Split("Send resync request").Length - 1;
    }

    [Fact]
    public void AClientThatFallsBehindIsSetToTheServersState()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => table.FoldButton.gameObject.activeSelf));
            Game.Click("Table_1/CallButton");
            bob.Next(MessageType.ActionRequest);

            // Hiding the second seat's cards makes the client disagree with the server. The wait
            // needs both a logged resync and the cards shown again, and the asserts after it check
            // that bets, the action animation flag and the dealer coin came back as well.
            table.Seats[1].Cards.SetActive(false);
            Assert.True(Game.Until(() => Resyncs() > 0 && table.Seats[1].Cards.activeSelf, 4));
            Assert.Equal("1", table.Seats[0].Bet.text);
            Assert.Equal("1", table.Seats[1].Bet.text);
            Assert.True(table.Seats[1].PlayActionAnimation);
            Assert.Equal(table.Seats[0].CoinPosition.transform.position, table.DealerCoin.transform.position);

            int hand = table.HandID;
            // Setting the hand id one behind makes the client look as if it is on an earlier hand.
            // The wait checks that the server's hand id is restored, after which seat 0 is
            // expected to hold 99 chips.
            table.HandID = hand - 1;
            Assert.True(Game.Until(() => table.HandID == hand, 4));
            Assert.Equal(99f, table.Seats[0].GetChips());
        }
    }

    [Fact]
    public void ASettledTableAsksNothing()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(1);
            SeatTests.BuyIn(1, 0, "100");
            // With only alice seated and nothing changing, running the game must log no resync
            // request.
            Game.RunFor(6);
            Assert.Equal(0, Resyncs());
        }
    }

    [Fact]
    public void AnotherPlayersDropMarksTheirSeatUntilTheyReturn()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            bob.Client.Disconnect("bye");
            Assert.True(Game.Until(() => Game.Shows("Table_1/Player2/BadConnectionImage")));
            Assert.True(table.Seats[1].Disconnected);

            // The AppIdentifier "PokerApp" must match the server's for Lidgren to accept the
            // connection. The hail is written in the order version, user name, password, and
            // logging in as bob again must clear his seat's bad-connection mark.
            NetClient back = new NetClient(new NetPeerConfiguration("PokerApp"));
            back.Start();
            NetOutgoingMessage hail = back.CreateMessage();
            hail.Write("1.0.0");
            hail.Write("bob");
            hail.Write("password");
            back.Connect("127.0.0.1", game.Server.Port, hail);
            Assert.True(Game.Until(() => !Game.Shows("Table_1/Player2/BadConnectionImage")));
            Assert.False(table.Seats[1].Disconnected);
            back.Shutdown("bye");
        }
    }

    [Fact]
    public void TheUsersOwnDropMarksTheSeatAndTheTableComesBackInStep()
    {
        // DecisionTime is raised to 20 on top of the fast settings so that bob's timer is still
        // counting after the client returns, which the timer-text check at the end needs.
        ServerSettings settings = Game.Fast();
        settings.DecisionTime = 20;
        using (Game game = new Game(settings, "--local-debug"))
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            int hand = table.HandID;
            Assert.True(Game.Until(() => table.FoldButton.gameObject.activeSelf));
            Game.Click("Table_1/CallButton");
            bob.Next(MessageType.ActionRequest);
            // Under --local-debug, the space key is followed by a wait for the user's own seat to
            // show the bad-connection mark.
            UnityEngine.ConsoleScreen.Key("space");
            Assert.True(Game.Until(() => Game.Shows("Table_1/Player1/BadConnectionImage")));
            // While alice is away, bob checks in the same hand. The hand moves on to the flop,
            // which the client must show once it is connected again.
            bob.Send(0, PacketTypes.CHECK, 1, hand);
            bob.Next(MessageType.ActionRequest);

            // Back within the hand: the flop, no mark on the own seat and bob's countdown running.
            Assert.True(Game.Until(() => Game.Text("ConnectionText") == "CONNECTED", 15));
            Assert.True(Game.Until(() => table.Card3Image.gameObject.activeSelf && !Game.Shows("Table_1/Player1/BadConnectionImage"), 3));
            Assert.Equal(hand, table.HandID);
            string left = Game.Text("Table_1/Player2/TimerText");
            Assert.True(Game.Until(() => Game.Text("Table_1/Player2/TimerText") != left, 3));
            Assert.Equal(0, table.SeatIndex);
        }
    }

    [Fact]
    public void ANewStartGetsItsSeatAndOptionsBack()
    {
        using (Game game = new Game())
        {
            TableController table = SeatTests.SitDown(2, 2, "100");
            Game.Click("Table_2/RunItTwiceButton");
            Assert.True(Game.Until(() => table.RunItTwiceToggle.isOn));

            // After the restart and a new login, table 2 must come back with seat index 2, shown
            // on Player3, with the run-it-twice option still on and no buy-in button offered.
            game.Restart();
            Game.LogIn("alice", "password");
            Assert.True(Game.Until(() => Game.Shows("Lobby")));
            table = TableTests.Open(2);
            Assert.True(table.IsSeated);
            Assert.Equal(2, table.SeatIndex);
            Assert.True(table.RunItTwiceToggle.isOn);
            Assert.Equal("alice", Game.Text("Table_2/Player3/PlayerName"));
            Assert.False(Game.Shows("Table_2/Player1/BuyinButton"));
        }
    }

    [Fact]
    public void StoppingTheServerShowsItsMessageOnEveryOpenTable()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableTests.Open(1);
            TableTests.Open(2);
            game.Server.Stop();
            // Only the first table is waited on, and the second is checked right after it.
            Assert.True(Game.Until(() => TableTests.Table(1).InfoText.text == "SERVER IS SHUTTING DOWN"));
            Assert.Equal("SERVER IS SHUTTING DOWN", TableTests.Table(2).InfoText.text);
        }
    }
}
