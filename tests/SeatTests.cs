/*
 * Checks buying in, others joining and leaving, tipping, refilling and running out of chips at a
 * seat. BuyIn, SitDown and PlayUntilOutOfChips drive the buy-in prompt and are shared with the
 * hand and option tests, and Chat reads a table's chat text. Seat indices are zero-based while the
 * scene names seats from Player1 upward, so seat 3 appears as Player4.
 */
extern alias server;
using UnityEngine;
using Xunit;
using server::PokerServer;

public class SeatTests
{
    internal static void BuyIn(int table, int seat, string amount)
    {
        Game.Click("Table_" + table + "/Player" + (seat + 1) + "/BuyinButton");
        // The short run gives the prompt time to open before its field is typed into.
        Game.RunFor(0.1f);
        Game.Type("BuyinPrompt/Input", amount);
        Game.Click("BuyinPrompt/YesButton");
    }

    /// <summary>
    /// Signs alice up and seats her at the table with that buy-in.
    /// </summary>
    internal static TableController SitDown(int id, int seat, string amount)
    {
        Game.SignUpAndLogIn("alice");
        TableController table = TableTests.Open(id);
        BuyIn(id, seat, amount);
        // Waits until the table reports the user seated before returning.
        Assert.True(Game.Until(() => table.IsSeated));
        return table;
    }

    public static string Chat(int table)
    {
        return TableTests.Table(table).ChatController.Content.text;
    }

    /// <summary>
    /// Seats alice with 20 at the heads-up table and bob beside her, tips her down to one chip,
    /// then lets her fold until she is under one big blind.
    /// </summary>
    internal static Bot PlayUntilOutOfChips(Game game, bool lobbyInFront)
    {
        TableController table = SitDown(1, 0, "20");
        // Nineteen tips of 1 take the 20 bought down to 1.
        for (int i = 0; i < 19; i++)
        {
            Game.Click("Table_1/TipButton");
            Game.RunFor(0.05f);
        }
        Assert.True(Game.Until(() => table.Seats[0].GetChips() == 1));
        // With the lobby in front, the table is behind when the user runs out of chips.
        if (lobbyInFront)
        {
            Game.Click("LobbyButton");
        }

        Bot bob = game.NewBot("bob");
        bob.Send(0, MessageType.BuyinToTable, 1, (byte)1, 100.0);
        // The user never acts, and the bot calls each request it gets, until the table reports the
        // user out of chips. Each wait allows 20 seconds.
        Assert.True(Game.Until(() => table.OutOfChips || bob.Got(MessageType.ActionRequest), 20));
        while (!table.OutOfChips)
        {
            if (bob.Got(MessageType.ActionRequest))
            {
                bob.Next(MessageType.ActionRequest);
                bob.Send(0, PacketTypes.CALL, 1, table.HandID);
            }
            Assert.True(Game.Until(() => table.OutOfChips || bob.Got(MessageType.ActionRequest), 20));
        }
        return bob;
    }

    [Fact]
    public void BuyingInSeatsTheUserAndTurnsAFiveSeatTable()
    {
        ServerSettings settings = Game.Fast();
        // With 150 credits, the prompt's default offer of 200 is more than the balance it shows.
        settings.StartingCredits = 150;
        using (Game game = new Game(settings))
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(2);
            Vector3 fixedPlace = Game.Find("Table_2/Player1").transform.position;

            Game.Click("Table_2/Player3/BuyinButton");
            Game.RunFor(0.1f);
            Assert.Equal("200", Game.Text("BuyinPrompt/Input"));
            Assert.Contains("150.00", Game.Text("BuyinPrompt/BalanceText"));
            // An empty amount and a non-numeric one both leave the user standing.
            Game.Type("BuyinPrompt/Input", string.Empty);
            Game.Click("BuyinPrompt/YesButton");
            Game.Type("BuyinPrompt/Input", "lots");
            Game.Click("BuyinPrompt/YesButton");
            Game.RunFor(0.5f);
            Assert.False(table.IsSeated);
            // 500 lies outside 40 to 200, and 160 is more than the 150 credits, so each keeps the
            // prompt open with its own message.
            Game.Type("BuyinPrompt/Input", "500");
            Game.Click("BuyinPrompt/YesButton");
            Assert.True(Game.Until(() => Game.Text("BuyinPrompt/Text") == "The buy-in must be between 40 and 200."));
            Game.Type("BuyinPrompt/Input", "160");
            Game.Click("BuyinPrompt/YesButton");
            Assert.True(Game.Until(() => Game.Text("BuyinPrompt/Text") == "You don't have enough credits."));

            Game.Type("BuyinPrompt/Input", "100");
            Game.Click("BuyinPrompt/YesButton");
            // 100 seats the user, and the credits drop to 150 - 100 = 50.00.
            Assert.True(Game.Until(() => table.IsSeated));
            Assert.False(Game.Shows("BuyinPrompt"));
            Assert.Equal("alice", Game.Text("Table_2/Player3/PlayerName"));
            Assert.Equal("100", Game.Text("Table_2/Player3/Chips"));
            // The table turns so that the user's seat takes Player1's place.
            Assert.Equal(fixedPlace, Game.Find("Table_2/Player3").transform.position);
            foreach (string option in new[] { "RunItTwiceToggle", "SitOutToggle", "ShowHandToggle", "PostBigBlindToggle", "RefillButton" })
            {
                Assert.True(Game.Shows("Table_2/" + option), option);
            }
            Assert.True(table.TipButton.interactable);
            // Once the user is seated, the other seats no longer offer a buy-in.
            Assert.False(Game.Shows("Table_2/Player1/BuyinButton"));
            Assert.True(Game.Until(() => Game.Text("PlayerCreditsText") == "50.00"));
        }
    }

    [Fact]
    public void OthersJoiningAndLeavingShowOnTheirSeat()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(2);
            Bot bob = game.NewBot("bob");
            bob.Send(0, MessageType.BuyinToTable, 2, (byte)3, 80.0);
            Assert.True(Game.Until(() => Game.Text("Table_2/Player4/PlayerName") == "bob"));
            Assert.Equal("80", Game.Text("Table_2/Player4/Chips"));
            Assert.Contains("BOB joined the table.", Chat(2));

            // Exiting frees the seat, which shows as empty again with its buy-in button back.
            bob.Send(0, MessageType.ExitTable, 2, true);
            Assert.True(Game.Until(() => Game.Text("Table_2/Player4/PlayerName") == "EMPTY SEAT"));
            Assert.True(Game.Shows("Table_2/Player4/BuyinButton"));
            Assert.Contains("BOB left the table.", Chat(2));
        }
    }

    [Fact]
    public void TippingTakesAChipAndTellsTheTable()
    {
        using (Game game = new Game())
        {
            TableController table = SitDown(1, 0, "50");

            Game.Click("Table_1/TipButton");
            // A tip of 1 takes 50 down to 49.
            Assert.True(Game.Until(() => Game.Text("Table_1/Player1/Chips") == "49"));
            Assert.Equal("Tipped +1", Game.Text("Table_1/Player1/MessageBox"));
            Assert.Contains("ALICE tipped the dealer (<color=#abd32f>1</color>)", Chat(1));
            Assert.Contains("tip", game.Manager.GetComponent<AudioSource>().Played);
        }
    }

    [Fact]
    public void RefillOffersTheDifferenceToTheMaximum()
    {
        using (Game game = new Game())
        {
            TableController table = SitDown(1, 0, "30");

            Game.Click("Table_1/RefillButton");
            Game.RunFor(0.1f);
            // With 30 chips at a table whose maximum is 100, refill offers 100 - 30 = 70.
            Assert.Equal("70", Game.Text("BuyinPrompt/Input"));
            Game.Type("BuyinPrompt/Input", "90");
            Game.Click("BuyinPrompt/YesButton");
            // 90 would make 120, over the maximum, so it is refused with the limit message, which
            // also labels a failure.
            Assert.True(Game.Until(() => Game.Text("BuyinPrompt/Text") == "You can have at most 100 chips at this table."), Game.Text("BuyinPrompt/Text"));

            Game.Type("BuyinPrompt/Input", "70");
            Game.Click("BuyinPrompt/YesButton");
            Assert.True(Game.Until(() => Game.Text("Table_1/Player1/Chips") == "100"));
            Assert.False(Game.Shows("BuyinPrompt"));
            Assert.Equal("Added 70", Game.Text("Table_1/Player1/MessageBox"));
            Assert.Contains("ALICE added (<color=#abd32f>70</color>)", Chat(1));

            Game.Click("Table_1/RefillButton");
            Game.RunFor(0.1f);
            // At the maximum, Refill opens no prompt.
            Assert.False(Game.Shows("BuyinPrompt"));
        }
    }

    [Fact]
    public void NoInTheOutOfChipsPromptStandsTheUserUp()
    {
        using (Game game = new Game())
        {
            PlayUntilOutOfChips(game, false);
            // The out-of-chips prompt is already open when the helper returns.
            Assert.True(Game.Shows("BuyinPrompt"));
            Assert.StartsWith("You don't have enough chips.", Game.Text("BuyinPrompt/Text"));
            Game.RunFor(0.1f);
            // Declining stands the user up: the seat empties, SeatIndex becomes -1 and the seat
            // options hide.
            Game.Click("BuyinPrompt/NoButton");
            Assert.True(Game.Until(() => Game.Text("Table_1/Player1/PlayerName") == "EMPTY SEAT"));
            Assert.Equal(-1, TableTests.Table(1).SeatIndex);
            Assert.False(Game.Shows("Table_1/SitOutToggle"));
        }
    }

    [Fact]
    public void OutOfChipsAsksWhenTheTableComesToFrontUntilTheTimerRunsOut()
    {
        using (Game game = new Game())
        {
            PlayUntilOutOfChips(game, true);
            // With the lobby in front the prompt waits, and it opens once the table comes to the
            // front.
            Assert.False(Game.Shows("BuyinPrompt"));
            Game.Click("TableLink_1");
            Game.RunFor(0.1f);
            Assert.True(Game.Shows("BuyinPrompt"));
            // Fast's 3-second buy-in timer closes the unanswered prompt within 5 seconds, and the
            // user is stood up.
            Assert.True(Game.Until(() => !Game.Shows("BuyinPrompt"), 5));
            Assert.True(Game.Until(() => Game.Text("Table_1/Player1/PlayerName") == "EMPTY SEAT"));
        }
    }

    [Fact]
    public void ComingBackTooSoonWithTooLittleShowsTheTimeLeft()
    {
        using (Game game = new Game())
        {
            TableController table = SitDown(2, 0, "150");
            Game.Click("Table_2/ExitButton");
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/YesButton");
            Assert.True(Game.Until(() => TableTests.Table(2) == null));

            TableTests.Open(2);
            BuyIn(2, 0, "50");
            // Leaving with 150 and coming straight back requires a buy-in of at least 150 again.
            Assert.True(Game.Until(() => Game.Text("BuyinPrompt/Text").Contains("must buy in with at least 150")));
            float secondsLeft = float.Parse(Game.Text("BuyinPrompt/Input"));
            // The input then holds the seconds left, between 1 and Fast's RatTime of 60.
            Assert.InRange(secondsLeft, 1, 60);
        }
    }
}
