/*
 * Tests the client's connection handling against a server that the tests stop, restart or start
 * with other settings. Connected reads the on-screen status, and BringServerBack starts a
 * fast-settings server on the same port and waits for that status. The tests cover the first
 * connect, retries that alternate between IPv4 and IPv6, a version mismatch, reconnecting without
 * a duplicate connection, and the local-debug key that drops the link.
 */
extern alias server;
using System.Diagnostics;
using System.Reflection;
using Lidgren.Network;
using UnityEngine;
using Xunit;
using server::PokerServer;

public class ConnectionTests
{
    private static bool Connected()
    {
        return Game.Text("ConnectionText") == "CONNECTED";
    }

    /// <summary>
    /// Starts a server again on the stopped one's port and waits for the client to reach it.
    /// </summary>
    private static void BringServerBack(Game game, int port)
    {
        ServerSettings settings = Game.Fast();
        settings.Port = port;
        game.StartServer(settings);
        Assert.True(Game.Until(Connected, 15));
    }

    [Fact]
    public void ConnectsAndTheNoticeSlidesAway()
    {
        using (Game game = new Game())
        {
            Assert.True(Game.Until(Connected));
            Assert.True(Game.Until(() => Game.Find("ConnectionNotice").transform.position.y <= -200, 5));
            Assert.True(Game.Shows("LoginPanel"));
            // The version shown matches the one the Bot sends in its hail.
            Assert.Equal("Version: 1.0.0", Game.Text("VersionNumber"));
            Assert.False(Game.Shows("TestServerText"));
        }
    }

    [Fact]
    public void RetriesSwitchingIPv4AndIPv6UntilAServerComesUp()
    {
        using (Game game = new Game())
        {
            int port = game.Server.Port;
            game.Server.Stop();

            // While no server answers, the client logs switches in both directions and keeps
            // showing TRYING TO CONNECT.
            Assert.True(Game.Until(() => Game.Log().Contains("Switched to IPv4"), 10));
            Assert.Contains("Switched to IPv6", Game.Log());
            Assert.Equal("TRYING TO CONNECT", Game.Text("ConnectionText"));

            BringServerBack(game, port);
        }
    }

    [Fact]
    public void AnotherVersionHidesThePanelsAndShowsTheNotice()
    {
        ServerSettings settings = Game.Fast();
        settings.Version = "2.0.0";
        using (Game game = new Game(settings))
        {
            // A server of version 2.0.0 makes the client show VersionText and keep the login,
            // registration and game panels hidden.
            Assert.True(Game.Until(() => Game.Shows("VersionText")));
            Assert.False(Game.Shows("LoginPanel"));
            Assert.False(Game.Shows("RegistrationPanel"));
            Assert.False(Game.Shows("GameCanvas"));
        }
    }

    [Fact]
    public void ConnectsAgainWhenTheServerComesBack()
    {
        using (Game game = new Game())
        {
            Assert.True(Game.Until(Connected));
            int port = game.Server.Port;
            game.Server.Stop();
            Assert.True(Game.Until(() => Game.Text("ConnectionText") == "TRYING TO CONNECT"));
            Assert.False(Game.Find("ConnectionNotice").GetComponent<ConnectionNotice>().Hidden);

            // Past the first check, so an earlier attempt would still be trying when the server returns.
            Game.RunFor(4.5f);
            BringServerBack(game, port);
            Game.RunFor(1);
            // The server's private NetServer is read by reflection, and a single connection shows
            // the reconnect did not leave a second one open.
            NetServer net = (NetServer)typeof(GameServer).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Server);
            Assert.Single(net.Connections);
        }
    }

    [Fact]
    public void LocalDebugSpaceDropsTheConnectionForFiveSeconds()
    {
        using (Game game = new Game(null, "--local-debug", "--test-server"))
        {
            Assert.True(Game.Until(Connected));
            Assert.True(Game.Shows("TestServerText"));

            ConsoleScreen.Key("space");
            // Space drops the link. The Stopwatch measures real time, and the reconnect must take
            // more than 5 s of it.
            Assert.True(Game.Until(() => !Connected()));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(Game.Until(Connected, 15));
            Assert.True(watch.Elapsed.TotalSeconds > 5);
        }
    }
}
