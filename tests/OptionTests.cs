/*
 * Checks the per-seat options. Each option button switches its toggle on and off through the
 * server, and a seat that sits out is kept out of new hands. Fold-check acts when the user's turn
 * comes, a bot's shown hand turns face up, and run-it-twice deals two boards. The seating helpers
 * from the hand and seat tests set up the table and the bot.
 */
using System.Linq;
using Xunit;

public class OptionTests
{
    [Fact]
    public void EachOptionButtonAsksForTheOtherStateAndShowsTheAnswer()
    {
        using (Game game = new Game())
        {
            TableController table = SeatTests.SitDown(2, 0, "100");

            foreach (string option in new[] { "RunItTwice", "ShowHand", "PostBigBlind", "SitOut" })
            {
                UnityEngine.UI.Toggle toggle = Game.Find("Table_2/" + option + "Toggle").GetComponent<UnityEngine.UI.Toggle>();
                Game.Click("Table_2/" + option + "Button");
                // The toggle changes only when the answer arrives, so each state is waited for.
                // The option name labels any failure.
                Assert.True(Game.Until(() => toggle.isOn), option);
                Game.Click("Table_2/" + option + "Button");
                Assert.True(Game.Until(() => !toggle.isOn), option);
            }
        }
    }

    [Fact]
    public void ASeatSittingOutIsNotDealtInUntilItIsBack()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            Game.Click("Table_1/SitOutButton");
            // Fifteen seconds let the current hand finish before the seat shows as sitting out.
            Assert.True(Game.Until(() => Game.Shows("Table_1/Player1/SittingOutImage") && Game.Shows("Table_1/InfoTextBackground"), 15));
            int hand = table.HandID;
            // Three seconds is longer than Fast's 2-second pause between hands, so a new hand
            // would have started had the seat been dealt in.
            Game.RunFor(3);
            Assert.Equal(hand, table.HandID);

            Game.Click("Table_1/SitOutButton");
            Assert.True(Game.Until(() => table.HandID > hand));
            Assert.False(Game.Shows("Table_1/Player1/SittingOutImage"));
            Assert.True(table.Seats[0].Cards.activeSelf);
        }
    }

    [Fact]
    public void FoldCheckInAdvanceActsAtTheUsersTurn()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => table.FoldButton.gameObject.activeSelf));
            // The toggle is hidden during the user's own turn and appears once the user has called
            // and is waiting.
            Assert.False(Game.Shows("Table_1/FoldCheckToggle"));
            Game.Click("Table_1/CallButton");
            Assert.True(Game.Until(() => Game.Shows("Table_1/FoldCheckToggle")));

            Game.Click("Table_1/FoldCheckButton");
            Assert.True(Game.Until(() => table.FoldCheckToggle.isOn));
            // The bot's first check closes preflop. Its second check is on the flop, where it acts
            // first, so the user's turn comes next.
            HandTests.Act(bob, table, PacketTypes.CHECK);
            HandTests.Act(bob, table, PacketTypes.CHECK);
            // The 3-second limit is under the 4-second decision time, so the check comes from the
            // toggle and not from a timeout. After acting, the toggle turns itself off.
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("ALICE checked"), 3));
            Assert.True(Game.Until(() => !table.FoldCheckToggle.isOn));
        }
    }

    [Fact]
    public void AShownHandIsTurnedUpAfterTheHand()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            // The bot asks to show its hand and waits for the server's reply before play goes on.
            bob.Send(0, PacketTypes.TOGGLESHOWHAND, 1, true);
            Assert.True(bob.Next(MessageType.ShowHandToggle) != null);
            Assert.True(Game.Until(() => table.FoldButton.gameObject.activeSelf));
            Game.Type("Table_1/BetInput", "10");
            Game.Click("Table_1/RaiseButton");
            HandTests.Act(bob, table, PacketTypes.FOLD);

            // The bot folds to the raise of 10, yet its shown cards turn face up.
            Assert.True(Game.Until(() => table.Seats[1].Cards.activeSelf && table.Seats[1].CardImages[0].sprite.name != "Cards/back"));
            Assert.Matches("^Cards/([2-9]|10|[jqka])[cdhs]$", table.Seats[1].CardImages[1].sprite.name);
        }
    }

    [Fact]
    public void RunItTwiceDealsASecondBoardAndSplitsEachBoardsPot()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = HandTests.SeatBoth(game, 1, out bob);
            Game.Click("Table_1/RunItTwiceButton");
            bob.Send(0, PacketTypes.TOGGLERIT, 1, true);
            // Both seats ask to run it twice. The user's turn is awaited so that the all-in goes
            // out in that hand.
            Assert.True(Game.Until(() => table.RunItTwiceToggle.isOn && table.FoldButton.gameObject.activeSelf));
            Game.Click("Table_1/BetShortcuts/MaxBetButton");
            Game.Click("Table_1/RaiseButton");
            HandTests.Act(bob, table, PacketTypes.CALL);

            // Both go all in for 100, which makes a pot of 200.
            Assert.True(Game.Until(() => table.PotTexts[0].text == "200"));
            Assert.True(Game.Until(() => table.Card5Image.gameObject.activeSelf && table.Card5Image_2.gameObject.activeSelf));
            Assert.Matches("^Cards/Community/", table.Card1Image_2.sprite.name);
            // Each board carries half of the 200, and each half splits into 50 per seat. That
            // gives four win lines, and both stacks end at 100.
            Assert.True(Game.Until(() => SeatTests.Chat(1).Split('\n').Count(l => l.Contains(" wins 50")) == 4));
            Assert.True(Game.Until(() => table.Seats[0].GetChips() == 100 && table.Seats[1].GetChips() == 100));
        }
    }
}
