/*
 * Exercises opening, switching and closing tables through the UI, as a user would, using the
 * static Game helpers for clicks, text reads and polling. Table finds a table's controller by its
 * Table_<id> object, and Open walks the lobby to that table and returns it. SyncTests reuses both
 * helpers. The tests cover lobby filtering, password prompts, the run-it-twice board, top-bar
 * links and their colours, the five-table limit and leaving a table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TableTests
{
    public static TableController Table(int id)
    {
        GameObject go = Game.Find("Table_" + id);
        // Returns null when no Table_<id> object exists, which tests use to wait for a table to
        // open or to close.
        return go == null ? null : go.GetComponent<TableController>();
    }

    /// <summary>
    /// Picks the table in the lobby and goes to it, as a user would.
    /// </summary>
    public static TableController Open(int id)
    {
        Game.Click("LobbyButton");
        // Ids 3 and 4 are reached through the Omaha four and Omaha five buttons, and every other
        // id through Hold'em. For example, Open(2) clicks HoldemButton.
        Game.Click(id == 3 ? "Omaha4Button" : id == 4 ? "Omaha5Button" : "HoldemButton");
        Assert.True(Game.Until(() => Game.Shows("TableEntryLink_" + id)));
        Game.Click("TableEntryLink_" + id);
        Game.Click("GoToTableButton");
        // Table 5 is password protected, so the prompt is answered with the password the password
        // test also accepts.
        if (id == 5)
        {
            Game.RunFor(0.1f);
            Game.Type("PasswordPrompt/Input", "secret");
            Game.Click("PasswordPrompt/YesButton");
        }
        // The log is passed as the failure message, so a table that never appears reports what
        // happened.
        Assert.True(Game.Until(() => Table(id) != null), Game.Log());
        // Lets the table initialise and its link take the highlight.
        Game.RunFor(0.3f);
        return Table(id);
    }

    [Fact]
    public void GoToTableOpensTheSelectedTableWithItsSeatsAndLink()
    {
        using (Game game = new Game())
        {
            Bot bot = game.NewBot("bob");
            // bob's buy-in at table 3 is why Player2 below shows bob with 100 chips while Player1
            // stays an empty seat.
            bot.Send(0, MessageType.BuyinToTable, 3, (byte)1, 100.0);
            Assert.True(bot.Next(MessageType.BuyinToTable).ReadBoolean());
            Game.SignUpAndLogIn("alice");

            TableController omaha = Open(3);
            Assert.Equal(Rules.Omaha4, omaha.Rules);
            Assert.Equal(Limit.PotLimit, omaha.Limit);
            Assert.Equal(5, omaha.Seats.Length);
            Assert.Equal("OMAHA FOUR - 1/2", Game.Text("Table_3/TableNameText"));
            Assert.Equal("TABLE ID: #3", Game.Text("Table_3/TableIDText"));
            Assert.Equal("EMPTY SEAT", Game.Text("Table_3/Player1/PlayerName"));
            Assert.True(Game.Shows("Table_3/Player1/BuyinButton"));
            Assert.Equal("bob", Game.Text("Table_3/Player2/PlayerName"));
            Assert.Equal("100", Game.Text("Table_3/Player2/Chips"));
            Assert.False(Game.Shows("Table_3/Player2/BuyinButton"));
            // Top-bar links are numbered in opening order. Table 3, opened first, reads 1, and
            // table 1, opened next, reads 2.
            Assert.Equal("1", Game.Text("TopBar/TableLink_3"));
            Assert.False(game.Manager.GoToTableButton.interactable);

            Game.Click("LobbyButton");
            // Back in the lobby, the entry of a table that is already open is drawn faded, with
            // alpha below 0.5.
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_3") && Game.Find("TableEntryLink_3").GetComponent<TableEntryController>().Name.color.a < 0.5f));
            TableController headsUp = Open(1);
            Assert.Equal(2, headsUp.Seats.Length);
            Assert.Equal(Rules.Holdem, headsUp.Rules);
            Assert.Equal("2", Game.Text("TopBar/TableLink_1"));
        }
    }

    [Fact]
    public void AWholeRunItTwiceBoardFillsBothRowsAndADelayedResetClearsIt()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController table = Open(1);
            // Ten cards fill both rows of a run-it-twice board. The tenth card, the second row's
            // fifth, must sit at CardPositions[9].
            table.DealTableCards(new List<string> { "uas", "uks", "uqs", "ujs", "u10s", "l2h", "l3h", "l4h", "l5h", "l6h" }, 0, true);
            Game.RunFor(0.6f);
            Assert.Equal("Cards/Community/6h", table.Card5Image_2.sprite.name);
            Assert.Equal(table.CardPositions[9].position, table.Card5Image_2.transform.position);

            // The reset is delayed by 0.1, so running for 0.3 lets it fire and hide the second
            // row.
            table.ResetTableInvoke(0.1f);
            Game.RunFor(0.3f);
            Assert.False(table.Card5Image_2.gameObject.activeSelf);
        }
    }

    [Fact]
    public void APasswordTableAsksForItsPassword()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_5")));
            Game.Click("TableEntryLink_5");
            Game.Click("GoToTableButton");
            Game.RunFor(0.1f);
            Assert.True(Game.Shows("PasswordPrompt"));

            // The empty password is checked at once without waiting, while the reply to a wrong
            // password is polled for. No table opens until the right password is given.
            Game.Type("PasswordPrompt/Input", string.Empty);
            Game.Click("PasswordPrompt/YesButton");
            Assert.Equal("Password field cannot be empty", Game.Text("PasswordInfoBox/Content"));
            Game.Type("PasswordPrompt/Input", "guess");
            Game.Click("PasswordPrompt/YesButton");
            Assert.True(Game.Until(() => Game.Text("PasswordInfoBox/Content") == "Wrong password."));
            Assert.Null(Table(5));

            Game.Type("PasswordPrompt/Input", "secret");
            Game.Click("PasswordPrompt/YesButton");
            Assert.True(Game.Until(() => Table(5) != null));
            Assert.False(Game.Shows("PasswordPrompt"));
        }
    }

    [Fact]
    public void LinksSwitchBetweenTablesAndTheLobby()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            TableController first = Open(1);
            TableController second = Open(2);
            // These are the normal colours of the selected link and of the unselected links.
            Color active = new Color(0.152f, 0.325f, 0.494f);
            Color inactive = new Color(0.243f, 0.254f, 0.262f);

            Game.Click("TableLink_1");
            Game.RunFor(0.2f);
            Assert.Equal(1, GlobalVars.Instance.CurrentTable);
            // The chosen table becomes the canvas's last child, so it draws on top, and only its
            // background is enabled.
            Assert.Equal(first.transform, game.Manager.GameCanvas.transform.Cast<Transform>().Last());
            Assert.True(first.BackgroundImage.enabled);
            Assert.False(second.BackgroundImage.enabled);
            Assert.Equal(active, game.Manager.TableLinks[1].GetComponent<UnityEngine.UI.Button>().colors.normalColor);
            Assert.Equal(inactive, game.Manager.TableLinks[2].GetComponent<UnityEngine.UI.Button>().colors.normalColor);
            Assert.Equal(inactive, game.Manager.LobbyButton.colors.normalColor);

            Game.Click("LobbyButton");
            Assert.True(Game.Shows("Lobby"));
            // -1 marks the lobby as current.
            Assert.Equal(-1, GlobalVars.Instance.CurrentTable);
            Assert.Equal(active, game.Manager.LobbyButton.colors.normalColor);
            Assert.Equal(inactive, game.Manager.TableLinks[1].GetComponent<UnityEngine.UI.Button>().colors.normalColor);
        }
    }

    [Fact]
    public void FiveTablesAtMost()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            for (int id = 1; id <= 5; id++)
            {
                Open(id);
            }
            Assert.Equal(5, game.Manager.OpenTables.Count);

            // With five tables open, trying table 5 again shows no password prompt, so no further
            // opening starts.
            Game.Click("LobbyButton");
            Game.Click("TableEntryLink_5");
            Game.Click("GoToTableButton");
            Game.RunFor(0.5f);
            Assert.False(Game.Shows("PasswordPrompt"));
        }
    }

    [Fact]
    public void LeavingAsksThenClosesTheTableAndRenumbersTheLinks()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Open(1);
            Open(2);

            // Leaving asks for confirmation, and No keeps table 2 open.
            Game.Click("Table_2/ExitButton");
            Assert.Equal("Are you sure you want to leave this table?", Game.Text("YesNoPrompt/Text"));
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/NoButton");
            Game.RunFor(0.5f);
            Assert.NotNull(Table(2));

            // Saying yes on table 1 closes it and removes its link. Table 2's link is then
            // renumbered from 2 to 1, and the lobby is shown.
            Game.Click("TableLink_1");
            Game.Click("Table_1/ExitButton");
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/YesButton");
            Assert.True(Game.Until(() => Table(1) == null));
            Assert.Null(Game.Find("TableLink_1"));
            Assert.Equal("1", Game.Text("TopBar/TableLink_2"));
            Assert.True(Game.Shows("Lobby"));
        }
    }
}
