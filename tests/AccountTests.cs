/*
 * xUnit tests drive the account screens (registration, login, remember-me, logout, the
 * forgotten-password link and the device-ID display) through a Game helper. Each test works inside
 * a using block, so its game is disposed when the test ends. Actions click objects by name, fill
 * the registration form or log in. Checks read UI text by object name or by a slash path such as
 * "InfoBoxLogin/Title". A check made right after an action asserts what changes at once, while
 * anything that needs a server reply goes through Game.Until, whose bool result is asserted; the
 * tests count on an account made by NewBot opening with the password "password".
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Reads the content of the registration info box, where the tests expect both the local rule
    /// messages and the server's refusal.
    /// </summary>
    private static string RegError()
    {
        return Game.Text("InfoBoxReg/Content");
    }

    [Fact]
    public void RegistrationRulesShowTheirMessages()
    {
        using (Game game = new Game())
        {
            Game.Click("CreateAccountButton");
            // Each call breaks one rule and keeps the others valid, so each message is tied to one
            // check: "ab" has 2 characters, below 3; the confirmation "passw0rd" differs; "pass"
            // has 4, below 6; "ab.org" has no "@"; "A" is refused as a full name.
            Game.FillRegistration("ab", "password", "password", "a@b.org", "Ann");
            Assert.Equal("Username needs to be between 3 and 16 characters in length.", RegError());
            Game.FillRegistration("annie", "password", "passw0rd", "a@b.org", "Ann");
            Assert.Equal("Passwords do not match.", RegError());
            Game.FillRegistration("annie", "pass", "pass", "a@b.org", "Ann");
            Assert.Equal("Password needs to be between 6 and 64 characters in length.", RegError());
            Game.FillRegistration("annie", "password", "password", "ab.org", "Ann");
            Assert.Equal("Please enter a valid email address.", RegError());
            Game.FillRegistration("annie", "password", "password", "a@b.org", "A");
            Assert.Equal("Please enter your full name.", RegError());

            // With the server stopped and game time run on, a valid form leaves the button at
            // "SIGN UP", unlike the connected case in the next test, where it reads "SIGNING
            // UP..." at once.
            game.Server.Stop();
            Game.RunFor(0.5f);
            Game.FillRegistration("annie", "password", "password", "a@b.org", "Ann");
            Assert.Equal("SIGN UP", Game.Text("RegButton"));
        }
    }

    [Fact]
    public void RegisteringFillsTheLoginAndATakenNameShowsTheServersError()
    {
        using (Game game = new Game())
        {
            // Waits for the connection first, so the bot account and the sign-up below reach the
            // server.
            Assert.True(Game.Until(() => Game.Text("ConnectionText") == "CONNECTED"));
            game.NewBot("taken");
            Game.Click("CreateAccountButton");
            Game.FillRegistration("taken", "password", "password", "t@b.org", "Tom");
            Assert.Equal("SIGNING UP...", Game.Text("RegButton"));
            // The button goes back to "SIGN UP" once the reply arrives; only then do the error
            // title and message hold.
            Assert.True(Game.Until(() => Game.Text("RegButton") == "SIGN UP"));
            Assert.Equal("Username is already taken.", RegError());
            Assert.Equal("ERROR!", Game.Text("InfoBoxReg/Title"));

            Game.FillRegistration("annie", "password", "password", "a@b.org", "Ann");
            Assert.True(Game.Until(() => Game.Shows("LoginPanel")));
            // A successful sign-up switches to the login panel with the new username already
            // filled in.
            Assert.Equal("annie", Game.Text("LoginUsernameField"));
            Assert.Equal("SUCCESS!", Game.Text("InfoBoxLogin/Title"));
        }
    }

    [Fact]
    public void LoginChecksTheFormThenTheServerThenShowsTheLobby()
    {
        using (Game game = new Game())
        {
            game.NewBot("alice");
            // "al" and "pass" get local messages; only the third try, with a longer password,
            // reaches the "LOGGING IN..." state.
            Game.LogIn("al", "password");
            Assert.Equal("Please enter your username.", Game.Text("InfoBoxLogin/Content"));
            Game.LogIn("alice", "pass");
            Assert.Equal("Please enter your password.", Game.Text("InfoBoxLogin/Content"));
            Game.LogIn("alice", "wrong-password");
            Assert.Equal("LOGGING IN...", Game.Text("LoginButton"));
            Assert.True(Game.Until(() => Game.Text("LoginButton") == "LOG IN"));
            Assert.Equal("ERROR!", Game.Text("InfoBoxLogin/Title"));

            Game.LogIn("alice", "password");
            Assert.True(Game.Until(() => Game.Shows("Lobby")));
            Assert.Equal("alice", Game.Text("TopBar/UsernameText"));
            // The credits and the server time are waited on separately after the lobby shows; the
            // time gets 15 as Until's second argument and must be two digits, a colon and two
            // digits with minutes 00 to 59.
            Assert.True(Game.Until(() => Game.Text("PlayerCreditsText") == "1000.00"));
            Assert.False(Game.Shows("LoginPanel"));
            Assert.Contains("success", game.Manager.GetComponent<AudioSource>().Played);
            Assert.True(Game.Until(() => Game.Text("ServerTimeText") != string.Empty, 15));
            Assert.Matches("^[0-2][0-9]:[0-5][0-9]$", Game.Text("ServerTimeText"));
        }
    }

    [Fact]
    public void RememberMeStoresTheLoginForTheNextStart()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice", true);
            // The stored session must not hold the username as plain text, yet a restart below
            // still fills both fields from it.
            string stored = File.ReadAllText(Path.Combine(game.Folder, "session.dat"));
            Assert.DoesNotContain("alice", stored);

            Game.Click("LogoutButton");
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/YesButton");
            Assert.True(Game.Until(() => Game.Shows("LoginPanel")));
            Assert.Equal("alice", Game.Text("LoginUsernameField"));

            game.Restart();
            Assert.Equal("alice", Game.Text("LoginUsernameField"));
            Assert.Equal("password", game.Manager.LoginPasswordField.text);

            Game.LogIn("alice", "password");
            Assert.True(Game.Until(() => Game.Shows("Lobby")), Game.Text("InfoBoxLogin/Content"));
            // After this second login a restart shows an empty username, so the stored login does
            // not last past it.
            game.Restart();
            Assert.Equal(string.Empty, Game.Text("LoginUsernameField"));
        }
    }

    [Fact]
    public void ForgotPasswordOpensTheLinkAndTenLogoClicksShowTheDeviceID()
    {
        using (Game game = new Game())
        {
            Game.Click("ForgotPasswordLink");
            Assert.Contains("OpenURL: " + GlobalVars.Instance.PASSWORD_LINK, Game.Log());

            // Nine clicks keep IDText hidden and the tenth shows it, pinning the threshold at
            // exactly ten.
            for (int i = 0; i < 9; i++)
            {
                Game.Click("LogoButton");
            }
            Assert.False(Game.Shows("IDText"));
            Game.Click("LogoButton");
            Assert.Equal("ID: " + SystemInfo.deviceUniqueIdentifier, Game.Text("IDText"));
        }
    }

    [Fact]
    public void LogoutAsksThenClosesTheTablesAndReturnsToLogin()
    {
        using (Game game = new Game())
        {
            Game.SignUpAndLogIn("alice");
            Assert.True(Game.Until(() => Game.Shows("TableEntryLink_1")));
            Game.Click("TableEntryLink_1");
            Game.Click("GoToTableButton");
            Assert.True(Game.Until(() => Game.Shows("Table_1")));

            Game.Click("LogoutButton");
            Assert.StartsWith("Logging out will close all open tables.", Game.Text("YesNoPrompt/Text"));
            Game.RunFor(0.1f);
            // Choosing No hides the prompt, and a second of game time later the top bar is still
            // shown, so cancelling keeps the user logged in.
            Game.Click("YesNoPrompt/NoButton");
            Assert.False(Game.Shows("YesNoPrompt"));
            Game.RunFor(1);
            Assert.True(Game.Shows("TopBar"));

            Game.Click("LogoutButton");
            Game.RunFor(0.1f);
            Game.Click("YesNoPrompt/YesButton");
            // Choosing Yes returns to login, removes the open table object, empties OpenTables and
            // clears the username.
            Assert.True(Game.Until(() => Game.Shows("LoginPanel")));
            Assert.False(Game.Shows("TopBar"));
            Assert.Null(Game.Find("Table_1"));
            Assert.Empty(game.Manager.OpenTables);
            Assert.Equal(string.Empty, Game.Text("LoginUsernameField"));
        }
    }
}
