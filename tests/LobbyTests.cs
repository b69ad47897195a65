/*
 * Checks the lobby's table lists against what the server reports: each table's entry, the tab each
 * game type lists under, the online count and user list, and how entries refresh and keep the
 * selection. Bots buy in by sending messages, so seat counts change without the Player's user.
 * Entry finds an entry by its link name and returns null when none is shown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// The expected colors for the player counts and for unselected names, compared exactly.
    /// </summary>
    private static readonly Color Red = new Color(0.611f, 0.098f, 0.094f);
    private static readonly Color Green = new Color(0.439f, 0.541f, 0.168f);
    private static readonly Color Grey = new Color(0.647f, 0.666f, 0.67f);

    private static TableEntryController Entry(int id)
    {
        GameObject go = Game.Find("TableEntryLink_" + id);
        return go == null ? null : go.GetComponent<TableEntryController>();
    }

    private static int[] Entries(GameObject parent)
    {
        // Inactive children are included, so lists under hidden tabs still report their table
        // indices in their order.
        return parent.GetComponentsInChildren<TableEntryController>(true).Select(e => e.Index).ToArray();
    }

    [Fact]
    public void TheTableListShowsEachTableInItsListWithPlayedTablesFirst()
    {
        using (Game game = new Game())
        {
            Bot bot = game.NewBot("bob");
            // A bot seats itself at table 5 before the user logs in, taking one of its five seats.
            bot.Send(0, MessageType.BuyinToTable, 5, (byte)0, 100.0);
            Assert.True(bot.Next(MessageType.BuyinToTable).ReadBoolean());
            Game.SignUpAndLogIn("alice");
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_1")));

            TableEntryController headsUp = Entry(1);
            Assert.Equal("HEADS UP", headsUp.Name.text);
            Assert.Equal("0.5/1", headsUp.Stakes.text);
            Assert.Equal("NO LIMIT", headsUp.Limit.text);
            Assert.Equal("0/2", headsUp.Players.text);
            Assert.Equal(Green, headsUp.Players.color);
            Assert.False(headsUp.Lock.gameObject.activeSelf);
            Assert.True(Entry(5).Lock.gameObject.activeSelf);
            Assert.Equal("1/5", Entry(5).Players.text);
            Assert.Equal("2 online", Game.Text("PlayerCountText"));

            // Table 5 has a seat taken, so it comes before tables 1 and 2 in the Holdem list.
            Assert.Equal(new[] { 5, 1, 2 }, Entries(game.Manager.HoldemTablesContent));
            Assert.Equal(new[] { 3 }, Entries(game.Manager.Omaha4TablesContent));
            Assert.Equal(new[] { 4 }, Entries(game.Manager.Omaha5TablesContent));
            Assert.Equal("POT LIMIT", game.Manager.Omaha4TablesContent.GetComponentInChildren<TableEntryController>().Limit.text);

            Bot carol = game.NewBot("carol");
            carol.Send(0, MessageType.BuyinToTable, 1, (byte)0, 100.0);
            bot.Send(0, MessageType.BuyinToTable, 1, (byte)1, 100.0);
            // Filling both seats of table 1 turns its count to 2/2 and red. The 12-second wait
            // spans a list refresh.
            Assert.True(Game.Until(() => Entry(1) != null && Entry(1).Players.text == "2/2", 12));
            Assert.Equal(Red, Entry(1).Players.color);
            Assert.Equal("3 online", Game.Text("PlayerCountText"));
            // The names are sorted before the comparison, so the order of the list does not
            // matter.
            Assert.Equal(new[] { "alice", "bob", "carol" }, game.Manager.UserList.GetComponentsInChildren<Text>().Select(t => t.text).OrderBy(n => n).ToArray());
        }
    }

    [Fact]
    public void TheListRefreshesOnlyWhileTheLobbyIsInFront()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_2")));
            // The lists in flight arrive first, so the entry that dims is the one on screen.
            Game.RunFor(1);
            Game.Click("TableEntryLink_1");
            Game.Click("GoToTableButton");
            Assert.True(Game.Until(() => Game.Shows("Table_1")));
            Game.RunFor(0.3f);
            Game.Click("LobbyButton");
            Game.Click("TableEntryLink_1");
            // The selected table is already open, so the go-to button is disabled.
            Assert.False(game.Manager.GoToTableButton.interactable);
            Game.Click("TableLink_1");

            Bot bot = game.NewBot("bob");
            bot.Send(0, MessageType.BuyinToTable, 2, (byte)0, 100.0);
            Assert.True(bot.Next(MessageType.BuyinToTable).ReadBoolean());
            // Eleven seconds pass with table 1 in front. The hidden Holdem list, read with its
            // inactive entries, still shows 0/5 because it was not refreshed.
            Game.RunFor(11);
            TableEntryController entry = game.Manager.HoldemTablesContent.GetComponentsInChildren<TableEntryController>(true).First(e => e.Index == 2);
            Assert.Equal("0/5", entry.Players.text);

            Game.Click("LobbyButton");
            // Bringing the lobby back to the front refreshes the list, which then counts the bot's
            // seat.
            Assert.True(Game.Until(() => Entry(2) != null && Entry(2).Players.text == "1/5"));
            Assert.True(Game.Until(() => Game.Text("PlayerCreditsText") == "1000.00"));
        }
    }

    [Fact]
    public void TabsShowTheirListAloneAndSelectionStaysMarked()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_1")));
            ClientManager manager = game.Manager;

            Game.Click("Omaha4Button");
            Assert.True(Game.Shows("Omaha4Tables"));
            Assert.False(Game.Shows("HoldemTables"));
            Assert.False(Game.Shows("Omaha5Tables"));
            // The chosen tab's button takes the highlight color and the other buttons take the
            // dark one.
            Assert.Equal(new Color(0.611f, 0.76f, 0.184f), manager.Omaha4Button.colors.normalColor);
            Assert.Equal(new Color(0.258f, 0.266f, 0.27f), manager.HoldemButton.colors.normalColor);
            Game.Click("Omaha5Button");
            Assert.True(Game.Shows("Omaha5Tables"));
            Assert.False(Game.Shows("Omaha4Tables"));
            Game.Click("HoldemButton");
            Assert.True(Game.Shows("HoldemTables"));
            Assert.False(Game.Shows("Omaha5Tables"));

            Game.Click("TableEntryLink_1");
            Assert.Equal(Color.white, Entry(1).Name.color);
            Assert.Equal("GO TO TABLE \"HEADS UP\"", Game.Text("GoToTableButton"));
            Assert.True(manager.GoToTableButton.interactable);
            Game.Click("TableEntryLink_2");
            // Selecting another entry greys the earlier name and marks the new one white.
            Assert.Equal(Grey, Entry(1).Name.color);
            Assert.Equal(Color.white, Entry(2).Name.color);

            TableEntryController before = Entry(2);
            // A refresh replaces the entry object, and the new object keeps the white selection
            // mark.
            Assert.True(Game.Until(() => Entry(2) != null && Entry(2) != before, 12));
            Assert.Equal(Color.white, Entry(2).Name.color);
        }
    }
}
