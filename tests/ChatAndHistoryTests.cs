/*
 * Tests chat and hand history through the client UI against a running server, with alice logged in
 * on screen and bob as a Bot. The chat test sends lines both ways and checks hiding the chat. The
 * history tests open the history window once with no hands and once after two played hands.
 * PlayHand plays a hand to its end by answering bob's action requests from the bot and clicking
 * alice's check or call button, while it reads the board from street messages and the shown cards
 * from the showdown. ReadCards turns card bytes into the texture names the history's sprites use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatAndHistoryTests
{
    [Fact]
    public void ChatGoesBothWaysSendsNoEmptyLineAndHides()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Text chat = TableTests.Open(1).ChatController.Content;
            Bot bot = game.NewBot("bob");
            // Bob polls table 1, and the test waits for the reply before alice chats.
            bot.Send(0, PacketTypes.POLLHANDID, 1);
            bot.Next(MessageType.PollHandID);

            Game.Type("Table_1/ChatInputField", "hello all");
            Game.Click("Table_1/SendChatButton");
            // The sender's name is shown upper-cased, and the input field is cleared after
            // sending.
            Assert.Equal("ALICE: hello all", chat.text);
            Assert.Equal(string.Empty, Game.Text("Table_1/ChatInputField"));
            NetIncomingMessage got = bot.Next(MessageType.ChatMessage);
            // The bot gets an Int32 of 1 before the line, and the line already carries the name
            // prefix.
            Assert.Equal(1, got.ReadInt32());
            Assert.Equal("ALICE: hello all", got.ReadString());

            bot.Send(0, MessageType.ChatMessage, 1, "hi alice");
            // Incoming lines are appended after a newline.
            Assert.True(Game.Until(() => chat.text == "ALICE: hello all\nBOB: hi alice"), chat.text);

            // An empty input sends nothing: the bot's next line is "bye".
            Game.Type("Table_1/ChatInputField", string.Empty);
            Game.Click("Table_1/SendChatButton");
            Assert.Equal("ALICE: hello all\nBOB: hi alice", chat.text);
            Game.Type("Table_1/ChatInputField", "bye");
            Game.Click("Table_1/SendChatButton");
            got = bot.Next(MessageType.ChatMessage);
            got.ReadInt32();
            Assert.Equal("ALICE: bye", got.ReadString());

            string[] parts = { "Table_1/Chat", "Table_1/ChatInputField", "Table_1/SendChatButton" };
            Game.Click("Table_1/ChatToggleButton");
            // With the predicate overload, this fails if any of the three parts is still shown;
            // the toggle's label flips between SHOW CHAT and HIDE.
            Assert.DoesNotContain(parts, Game.Shows);
            Assert.Equal("SHOW CHAT", Game.Text("Table_1/ChatToggleButton"));
            Game.Click("Table_1/ChatToggleButton");
            Assert.All(parts, p => Assert.True(Game.Shows(p)));
            Assert.Equal("HIDE", Game.Text("Table_1/ChatToggleButton"));
        }
    }

    [Fact]
    public void HistoryWithoutHandsSaysNoHandsAvailable()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(1);
            Game.Click("Table_1/HandHistoryButton");
            // Even with no hands, the list gets exactly one entry. That placeholder cannot be
            // selected, so its indicator stays off and no hand title appears.
            Assert.True(Game.Until(() => Entries(table).Length == 1));
            Game.RunFor(0.3f);
            HandHistoryController entry = Entries(table)[0];
            Assert.True(Game.Shows("Table_1/HandHistoryWindow"));
            Assert.Equal("NO HANDS AVAILABLE", entry.IDText.text);
            entry.GetComponent<Button>().onClick.Invoke();
            Assert.False(entry.ActiveIndicator.activeSelf);
            Assert.Equal(string.Empty, table.SelectedHandEventTitle.text);
        }
    }

    [Fact]
    public void HistoryListsHandsAndShowsTheSelectedOne()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = TableTests.Open(1);
            SeatTests.BuyIn(1, 0, "100");
            Bot bot = game.NewBot("bob");
            // Bob buys into table 1 at seat 1 with 100.0, which is sent as a byte and a double, so
            // alice holds seat 0 and bob holds seat 1.
            bot.Send(0, MessageType.BuyinToTable, 1, (byte)1, 100.0);

            var folded = new List<string>();
            // The first hand ends with bob folding on the flop, so only three board cards are
            // collected; the second goes to a showdown and fills both board and shown.
            int foldedId = PlayHand(bot, true, folded, null);
            var board = new List<string>();
            var shown = new Dictionary<int, List<string>>();
            int shownId = PlayHand(bot, false, board, shown);
            // The hand goes into the history once its pots have reached the seats.
            Game.RunFor(1.5f);
            // The title names the history's own table, not the one picked last in the lobby.
            TableTests.Open(2);
            Game.Click("TableLink_1");

            Game.Click("Table_1/HandHistoryButton");
            // Opening the history selects the newest hand, which fills the title; entries are
            // listed newest first.
            Assert.True(Game.Until(() => table.SelectedHandEventTitle.text != string.Empty));
            HandHistoryController[] entries = Entries(table);
            Assert.True(entries[0].ActiveIndicator.activeSelf);
            Assert.Equal("#" + shownId, entries[0].IDText.text);
            Assert.Equal("#" + foldedId, entries[1].IDText.text);
            Assert.False(entries[1].ActiveIndicator.activeSelf);
            // The shown hand's entry shows five community cards and the folded hand's entry shows
            // three, with no second row of cards in either.
            AssertBoard(entries[0], board);
            AssertBoard(entries[1], folded);

            Assert.Equal("#" + shownId + " Table ID #1", table.SelectedHandEventTitle.text);
            string text = table.SelectedHandEventText.text;
            Assert.Contains("<b>DEALER:</b> deals the flop: " + string.Join(" ", board.Take(3)) + "\n", text);
            Assert.Contains("<b>DEALER:</b> deals the river: " + board[4] + "\n", text);
            // Each timestamp must be the clock's short time for now or for one or two minutes ago,
            // which allows for minute boundaries passed while the hands ran.
            var times = Enumerable.Range(0, 3).Select(m => DateTime.Now.AddMinutes(-m).ToShortTimeString()).ToList();
            MatchCollection stamps = Regex.Matches(text, "<color=#008080ff>(.*?)</color>\n<b>");
            // There must be at least six stamps, and the count of stamps must equal the count of
            // bold labels, so each speaker label is preceded by its time.
            Assert.True(stamps.Count >= 6 && stamps.Count == Regex.Matches(text, "<b>").Count, text);
            Assert.All(stamps, s => Assert.Contains(s.Groups[1].Value, times));

            HandEventController[] rows = Rows(table);
            Assert.Equal(2, rows.Length);
            string[] names = { "ALICE", "BOB" };
            // Seat 0 is alice and seat 1 is bob; each player row shows that seat's two hole cards
            // from the showdown first.
            for (int seat = 0; seat < 2; seat++)
            {
                HandEventController row = rows.Single(r => r.Description.text.StartsWith("<b>" + names[seat] + ":</b> "));
                Assert.Equal(shown[seat].Select(c => "Cards/" + c), row.Cards.Take(2).Select(i => i.sprite.name));
            }

            // Selecting the older entry moves the indicator and replaces the title and text; a
            // hand without a showdown has no player rows.
            entries[1].GetComponent<Button>().onClick.Invoke();
            Game.RunFor(0.1f);
            Assert.True(entries[1].ActiveIndicator.activeSelf);
            Assert.False(entries[0].ActiveIndicator.activeSelf);
            Assert.Equal("#" + foldedId + " Table ID #1", table.SelectedHandEventTitle.text);
            text = table.SelectedHandEventText.text;
            Assert.Contains("<b>DEALER:</b> deals the flop: " + string.Join(" ", folded) + "\n", text);
            Assert.Contains("<b>BOB:</b> folds\n", text);
            Assert.DoesNotContain("river", text);
            Assert.Empty(Rows(table));

            Game.Click("Table_1/HandHistoryWindow/CloseHandHistoryButton");
            Assert.False(Game.Shows("Table_1/HandHistoryWindow"));
        }
    }

    private static HandHistoryController[] Entries(TableController table)
    {
        return table.HandHistoryLeftContent.GetComponentsInChildren<HandHistoryController>();
    }

    private static HandEventController[] Rows(TableController table)
    {
        return table.HandHistoryRightContent.GetComponentsInChildren<HandEventController>();
    }

    private static void AssertBoard(HandHistoryController entry, List<string> board)
    {
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(i < board.Count, entry.Cards[i].gameObject.activeSelf);
            Assert.False(entry.Cards2[i].gameObject.activeSelf);
        }
        Assert.Equal(board.Select(c => "Cards/Community/" + c), entry.Cards.Take(board.Count).Select(i => i.sprite.name));
    }

    // Texture names: the value (2..10, j q k a) and the suit's first letter.
    private static List<string> ReadCards(NetIncomingMessage msg, int count)
    {
        var cards = new List<string>();
        for (; count > 0; count--)
        {
            // Each card is a value byte then a suit byte. Values above 10 use the first letter of
            // their Card.VALUE name, while 10 stays "10", followed by the suit name's first
            // letter, lower-cased.
            byte v = msg.ReadByte();
            cards.Add(((v > 10 ? ((Card.VALUE)v).ToString().Remove(1) : v.ToString()) + ((Card.SUIT)msg.ReadByte()).ToString().Remove(1)).ToLower());
        }
        return cards;
    }

    // Plays the next hand, calling and checking (the bot folds on the flop if foldOnFlop);
    // collects the board and the shown hands by seat; returns the hand ID.
    private static int PlayHand(Bot bot, bool foldOnFlop, List<string> board, Dictionary<int, List<string>> shown)
    {
        // This waits 20 instead of the default 10 for the hand to start.
        NetIncomingMessage start = bot.Next(MessageType.StartRound, 20);
        start.ReadInt32();
        start.ReadInt32(); // dealer, blinds and next seat: four bytes
        // The third Int32 is the hand ID, which is returned and sent back with bob's actions.
        int hand = start.ReadInt32();
        MessageType[] streets = { MessageType.Flop, MessageType.Turn, MessageType.River };
        // The loop allows at most 600 steps of 0.05 s, which is 30 s of game time, before the hand
        // counts as stuck.
        for (int frame = 0; !bot.Got(MessageType.PotDistribution); frame++)
        {
            Assert.True(frame < 600, "the hand did not end");
            Game.RunFor(0.05f);
            // Streets are checked in Flop, Turn, River order on each step, so the board stays in
            // deal order even if several arrive in one step.
            foreach (MessageType street in streets.Where(bot.Got))
            {
                NetIncomingMessage msg = bot.Next(street);
                msg.ReadInt64(); // table and hand IDs
                // Each pot is a string and a double, and a further double follows the pots before
                // the cards.
                for (int pots = msg.ReadInt32(); pots > 0; pots--)
                {
                    msg.ReadString();
                    msg.ReadDouble();
                }
                msg.ReadDouble();
                board.AddRange(ReadCards(msg, street == MessageType.Flop ? 3 : 1));
            }
            if (bot.Got(MessageType.ActionRequest))
            {
                NetIncomingMessage request = bot.Next(MessageType.ActionRequest);
                request.ReadInt32();
                request.ReadBoolean();
                bool free = request.ReadBoolean();
                // When foldOnFlop is set, bob folds once any board card is known. Otherwise he
                // checks when the request's second bool is true, and calls when it is false.
                bot.Send(0, foldOnFlop && board.Count > 0 ? PacketTypes.FOLD : free ? PacketTypes.CHECK : PacketTypes.CALL, 1, hand);
            }
            // Alice plays from the UI, and only the first shown of the two buttons is clicked,
            // with Check ahead of Call.
            foreach (string button in new[] { "Table_1/CheckButton", "Table_1/CallButton" }.Where(Game.Shows).Take(1))
            {
                Game.Click(button);
            }
        }
        bot.Next(MessageType.PotDistribution);
        // A folded hand has no showdown, so callers pass null to skip reading it.
        if (shown != null)
        {
            NetIncomingMessage showdown = bot.Next(MessageType.Showdown);
            showdown.ReadInt64(); // table and hand IDs
            showdown.ReadByte(); // rules
            int players = showdown.ReadByte();
            int perHand = showdown.ReadByte();
            for (int p = 0; p < players; p++)
            {
                // Each shown player is a seat byte followed by perHand cards, stored by seat.
                shown[showdown.ReadByte()] = ReadCards(showdown, perHand);
            }
        }
        return hand;
    }
}
