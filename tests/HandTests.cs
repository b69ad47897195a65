/*
 * Checks how a table plays a hand, seen from the Player's seat and from a bot in the next seat.
 * SeatBoth seats the Player's user at seat 0 and a bot at seat 1, then waits for the first hand.
 * After that, the bot answers each action request through Act, while the user acts by clicking the
 * table's buttons. Assertions read the table controller's seats, board, pot and slider, the chat
 * text, and the messages the bot receives.
 */
extern alias server;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using server::PokerServer;

public class HandTests
{
    /// <summary>
    /// Alice (the Player's user) takes seat 0 and deals the first hand; bob takes seat 1.
    /// </summary>
    internal static TableController SeatBoth(Game game, int id, out Bot bob)
    {
        TableController table = SeatTests.SitDown(id, 0, "100");
        bob = game.NewBot("bob");
        // The bot also buys in for 100, so both stacks start even, and the first hand begins once
        // the second seat fills.
        bob.Send(0, MessageType.BuyinToTable, id, (byte)1, 100.0);
        Assert.True(Game.Until(() => table.HandID > 0));
        return table;
    }

    internal static void Act(Bot bot, TableController table, PacketTypes action, double extra = 0)
    {
        // The bot waits for its own action request before sending, so no action goes out before
        // the server asks for it. The current HandID goes with every action, and only raises and
        // bets carry an amount.
        bot.Next(MessageType.ActionRequest);
        if (action == PacketTypes.RAISE || action == PacketTypes.BET)
        {
            bot.Send(0, action, table.TableIndex, table.HandID, extra);
        }
        else
        {
            bot.Send(0, action, table.TableIndex, table.HandID);
        }
    }

    private static bool UsersTurn(TableController table)
    {
        // The fold button is active only while the user is asked to act, so it marks the user's
        // turn.
        return table.FoldButton.gameObject.activeSelf;
    }

    private static string Sprite(Image image)
    {
        return image.sprite.name;
    }

    [Fact]
    public void ARoundStartsWithTheDealerBlindsAndCards()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);

            Assert.True(table.DealerCoin.activeSelf);
            Assert.Equal(table.Seats[0].CoinPosition.transform.position, table.DealerCoin.transform.position);
            // Heads-up, the dealer at seat 0 posts the small blind, leaving 100 - 0.5 = 99.5. Seat
            // 1 posts the big blind, leaving 100 - 1 = 99.
            Assert.Equal("0.5", table.Seats[0].Bet.text);
            Assert.Equal(99.5f, table.Seats[0].GetChips());
            Assert.Equal("1", table.Seats[1].Bet.text);
            Assert.Equal(99f, table.Seats[1].GetChips());
            Assert.True(table.Seats[1].Cards.activeSelf);
            // The user sees only the backs of the bot's hole cards.
            Assert.Equal(new[] { "Cards/back", "Cards/back" }, table.Seats[1].CardImages.Where(i => i.gameObject.activeSelf).Select(Sprite));
            Assert.Equal("HAND ID: #" + table.HandID, Game.Text("Table_1/HandIDText"));
        }
    }

    [Fact]
    public void AStackUnderTheBlindPostsAllItHas()
    {
        ServerSettings settings = Game.Fast();
        // A 30-second buy-in timer keeps the out-of-chips prompt open for the whole check, so the
        // seat is not given up partway through.
        settings.BuyinTimer = 30;
        using (Game game = new Game(settings))
        {
            SeatTests.PlayUntilOutOfChips(game, false);
            TableController table = TableTests.Table(1);
            int hand = table.HandID;
            // The helper leaves the user under one big blind. In the next hand the user is big
            // blind at seat 0 and can post only the 0.5 still held.
            Assert.True(Game.Until(() => table.HandID > hand));
            Assert.Equal(0, table.BigBlindIndex);
            Assert.Equal("0.5", table.Seats[0].Bet.text);
        }
    }

    [Fact]
    public void EachUserSeesTheirOwnOmahaCardsAndBacksElsewhere()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 3, out bob);
            // Table 3 deals four-card Omaha. The wait lasts until the user's own cards turn face
            // up.
            Assert.True(Game.Until(() => table.Seats[0].CardImages[0].sprite.name != "Cards/back"));

            Image[] own = table.Seats[0].CardImages.Where(i => i.gameObject.activeSelf).ToArray();
            Assert.Equal(4, own.Length);
            Assert.All(own, i => Assert.Matches("^Cards/([2-9]|10|[jqka])[cdhs]$", Sprite(i)));
            Assert.Equal(4, table.Seats[1].CardImages.Count(i => i.gameObject.activeSelf && Sprite(i) == "Cards/back"));

            Lidgren.Network.NetIncomingMessage cards = bob.Next(MessageType.Cards);
            // The bot's Cards message starts with the table id 3, then the hand id, then the rules
            // byte.
            Assert.Equal(3, cards.ReadInt32());
            Assert.Equal(table.HandID, cards.ReadInt32());
            Assert.Equal((byte)Rules.Omaha4, cards.ReadByte());
            Assert.Equal(1, cards.ReadByte());
        }
    }

    [Fact]
    public void TheUsersTurnShowsTheControlsTheRequestAllows()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Assert.True(Game.Shows("Table_1/Player1/TimerText"));
            Assert.Matches("^[0-9]+$", Game.Text("Table_1/Player1/TimerText"));
            // Preflop the dealer acts first and owes 0.5 to match the big blind, so Call reads 0.5
            // and Check is hidden. The slider runs from a minimum raise-to of 2 up to 100, which
            // is the 99.5 left plus the 0.5 already posted.
            Assert.Equal("CALL 0.5", Game.Text("Table_1/CallButton"));
            Assert.True(Game.Shows("Table_1/RaiseButton"));
            Assert.False(Game.Shows("Table_1/CheckButton"));
            Assert.Equal(2, table.BetSlider.minValue);
            Assert.Equal(100, table.BetSlider.maxValue);
            Assert.Contains("action_alert", game.Manager.GetComponent<AudioSource>().Played);

            // A typed amount above the slider's maximum is clamped, so 500 shows as 100.
            Game.Type("Table_1/BetInput", "500");
            Assert.Equal("100", Game.Text("Table_1/BetInput"));
            Game.Click("Table_1/BetShortcuts/MaxBetButton");
            Assert.Equal("All IN", Game.Text("Table_1/RaiseButton"));
            Game.Click("Table_1/BetShortcuts/MinBetButton");
            Assert.Equal(2, table.BetSlider.value);
            Assert.Equal("RAISE", Game.Text("Table_1/RaiseButton"));

            // The user's call and the bot's check close preflop. On the flop the bot acts first
            // and bets 1, and then the user is asked again.
            Game.Click("Table_1/CallButton");
            Act(bob, table, PacketTypes.CHECK);
            Act(bob, table, PacketTypes.BET, 1.0);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Assert.Equal(4, table.TotalPot);
            Game.Click("Table_1/BetShortcuts/PotBetButton");
            Assert.Equal(3, table.BetSlider.value);
            Game.Click("Table_1/BetShortcuts/ThreeBetButton");
            Assert.Equal(2, table.BetSlider.value);
        }
    }

    [Fact]
    public void PotLimitCapsTheSliderAtThePot()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 3, out bob);
            Assert.True(Game.Until(() => UsersTurn(table)));
            // Table 3 is pot limit, so the most the user can raise to equals the pot, which after
            // the blinds stays under 10.
            Assert.Equal(table.TotalPot, table.BetSlider.maxValue);
            Assert.True(table.BetSlider.maxValue < 10);
        }
    }

    [Fact]
    public void ActionsSendTheirAmountsAndEverySeatSeesThem()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Game.Type("Table_1/BetInput", "6");
            Game.Click("Table_1/RaiseButton");
            Lidgren.Network.NetIncomingMessage raise = bob.Next(MessageType.Raise);
            // The two leading integers of the Raise message are skipped. The byte is the user's
            // seat 0 and the double is the raise-to amount of 6.
            raise.ReadInt32();
            raise.ReadInt32();
            Assert.Equal(0, raise.ReadByte());
            Assert.Equal(6, raise.ReadDouble());
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("ALICE raised to (<color=#abd32f>6</color>)")));
            // Raising to 6 from 100 leaves 94.
            Assert.Equal(94f, table.Seats[0].GetChips());
            Assert.False(UsersTurn(table));
            Assert.Contains("chips", game.Manager.GetComponent<AudioSource>().Played);

            Act(bob, table, PacketTypes.CALL);
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("BOB called (<color=#abd32f>6</color>)")));
            Act(bob, table, PacketTypes.CHECK);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Assert.Contains("BOB checked", SeatTests.Chat(1));
            // The preflop bets are swept into the pot before the user bets again.
            Assert.True(Game.Until(() => !table.Seats[0].PlayerBet.activeSelf));

            Game.Click("Table_1/FoldButton");
            // Folding when a free check is possible asks for confirmation instead of folding, and
            // No keeps the hand alive.
            Assert.Equal("You can check for free. Are you sure you wish to fold your cards?", Game.Text("YesNoPrompt/Text"));
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/NoButton");
            Game.Type("Table_1/BetInput", "4");
            Assert.Equal("4", Game.Text("Table_1/BetInput"));
            Game.Click("Table_1/BetButton");
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("ALICE bet (<color=#abd32f>4</color>)")));
            // The bet shows on the user's seat until the next sweep.
            Assert.Equal("4", table.Seats[0].Bet.text);

            int hand = table.HandID;
            Act(bob, table, PacketTypes.FOLD);
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("BOB folded")));
            Assert.False(table.Seats[1].Cards.activeSelf);

            // The uncalled 4 goes back and the pot of 12 is counted once.
            float most = 0;
            // The largest stack seen is kept because the next hand's blind can lower the stack
            // before the wait ends. The user's 94 after the raise plus the pot of 12 gives 106.
            Assert.True(Game.Until(() => (most = System.Math.Max(most, table.Seats[0].GetChips())) > 0 && table.HandID > hand));
            Assert.Equal(106f, most);
            Assert.Contains("ALICE wins 12", SeatTests.Chat(1));
        }
    }

    [Fact]
    public void TheTimebankExtendsTheTurnThenTheServerActs()
    {
        ServerSettings settings = Game.Fast();
        // A 3-second timebank lets the user stretch the 4-second decision time set by Fast.
        settings.Timebank = 3;
        using (Game game = new Game(settings))
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Assert.True(Game.Shows("Table_1/Player1/TimebankButton"));
            Game.Click("Table_1/Player1/TimebankButton");
            // The timer reads above 4 only after the timebank adds its seconds, and the button
            // hides once it has been used.
            Assert.True(Game.Until(() => int.Parse(Game.Text("Table_1/Player1/TimerText")) > 4));
            Assert.False(Game.Shows("Table_1/Player1/TimebankButton"));

            // Twelve seconds cover the decision time plus the timebank before the user is folded
            // without acting.
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("ALICE folded"), 12));
            Assert.False(UsersTurn(table));
        }
    }

    [Fact]
    public void StreetsDealTheBoardAndSweepTheBetsIntoThePot()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Game.Click("Table_1/CallButton");
            Act(bob, table, PacketTypes.CHECK);
            // Bob bets as soon as he is asked: the user's turn comes after the sweep and the deal.
            Act(bob, table, PacketTypes.BET, 2.0);
            Assert.True(Game.Until(() => UsersTurn(table)));
            // The user put in 1 preflop, so 99 is left to bet. The blinds of 1 and 1 make a pot of
            // 2, and the turn card is not out yet.
            Assert.Equal(99, table.BetSlider.maxValue);
            Assert.False(table.Seats[0].PlayerBet.activeSelf);
            Assert.True(table.PotObjects[0].activeSelf);
            Assert.Equal("2", table.PotTexts[0].text);
            Assert.Matches("^Cards/Community/([2-9]|10|[jqka])[cdhs]$", Sprite(table.Card1Image));
            Assert.False(table.Card4Image.gameObject.activeSelf);

            Game.Click("Table_1/CallButton");
            Act(bob, table, PacketTypes.CHECK);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Game.Click("Table_1/CheckButton");
            Assert.True(Game.Until(() => table.Card5Image.gameObject.activeSelf));
            Assert.True(table.Card4Image.gameObject.activeSelf);
            // Calling the bot's 2 and then two checks on the turn give a pot of 2 + 2 + 2 = 6 once
            // the river is dealt.
            Assert.True(Game.Until(() => table.PotTexts[0].text == "6"));
        }
    }

    [Fact]
    public void AnAllInRunsTheBoardOutAndPaysTheWinnersAtShowdown()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            int hand = table.HandID;
            Assert.True(Game.Until(() => UsersTurn(table)));
            Game.Click("Table_1/BetShortcuts/MaxBetButton");
            // The user raises the whole stack and the bot calls, which puts both all in. The cards
            // turn up and the board runs out with no more requests.
            Game.Click("Table_1/RaiseButton");
            Act(bob, table, PacketTypes.CALL);

            Assert.True(Game.Until(() => table.Seats[1].CardImages[0].sprite.name != "Cards/back"));
            // Leaving is blocked while the hand runs out and allowed again once the next hand
            // starts.
            Assert.False(table.ExitButton.interactable);
            // Every card is dealt before anyone is paid, and the pot leaves the table with the chips.
            Assert.True(Game.Until(() => SeatTests.Chat(1).Contains("ALICE wins 100") && SeatTests.Chat(1).Contains("BOB wins 100")));
            Assert.True(table.Card5Image.gameObject.activeSelf);
            // The assertions expect each seat to win 100 and to end back at 100 chips.
            Assert.True(Game.Until(() => table.Seats[0].GetChips() == 100 && table.Seats[1].GetChips() == 100));
            Assert.False(table.PotObjects[0].activeSelf);
            Assert.True(Game.Until(() => table.HandID > hand));
            Assert.True(table.ExitButton.interactable);
        }
    }

    [Fact]
    public void ALoneSeatWaitsForMorePlayers()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(1);
            SeatTests.BuyIn(1, 0, "100");
            // With only one seat filled, no hand starts.
            Assert.True(Game.Until(() => Game.Text("Table_1/InfoTextBackground") == "WAITING FOR MORE PLAYERS"));
        }
    }

    [Fact]
    public void ATableBehindThatWaitsForTheUserHighlightsItsLink()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            int hand = table.HandID;
            TableTests.Open(2);
            // Opening table 2 puts table 1 behind. When table 1 waits on the user in a later hand,
            // its link takes the exit button's normal color. Fifteen seconds let one hand end and
            // the next reach the user.
            Assert.True(Game.Until(() => table.HandID > hand && table.RoundAction, 15));
            Assert.Equal(table.ExitButton.colors.normalColor, game.Manager.TableLinks[1].GetComponent<Button>().colors.normalColor);
        }
    }

    [Fact]
    public void OwnCardsFoldedBehindShowInTheNextHandAfterASwitch()
    {
        using (Game game = new Game())
        {
            Bot bob;
            TableController table = SeatBoth(game, 1, out bob);
            TableTests.Open(2);
            Assert.True(Game.Until(() => UsersTurn(table)));
            Game.Click("Table_1/FoldButton");
            Assert.True(Game.Until(() => !table.Seats[0].Cards.activeSelf));
            // Folding hides the user's cards. The link brings table 1 to the front, and the cards
            // must show again, each image enabled.
            Game.Click("TableLink_1");
            // The next hand deals them again.
            Assert.True(Game.Until(() => table.Seats[0].Cards.activeSelf));
            Assert.All(table.Seats[0].CardImages.Where(i => i.gameObject.activeSelf), i => Assert.True(i.enabled));
        }
    }
}
