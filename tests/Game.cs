/*
 * Sets up one isolated world per test: a game server started in-process, a fresh temporary data
 * folder, and the Player's scene loaded and pointed at the server's port. Static helpers find
 * scene objects by path, drive them, and wait on conditions through the engine loop. The sign-up
 * and log-in helpers chain those steps into the usual entry flow. Bots made through NewBot are
 * kept so that Dispose can shut each one down before it stops the server and deletes the folder.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using server::PokerServer;

/// <summary>
/// One test's world: the server stand-in in-process on a free port and the Player's scene on it.
/// </summary>
public sealed class Game : IDisposable
{
    public GameServer Server;
    /// <summary>
    /// A new GUID for each instance keeps every test's saved data and log apart, so no run reads
    /// files left by another.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "pokerapp-" + Guid.NewGuid().ToString("N"));
    private readonly List<Bot> bots = new List<Bot>();

    public Game(ServerSettings settings = null, params string[] args)
    {
        // The engine is reset before anything loads. The data path is set before the scene loads,
        // so whatever the Player writes lands in Folder.
        Engine.Reset();
        Directory.CreateDirectory(Folder);
        Application.persistentDataPath = Folder;
        // The server must start before the scene loads, because the port passed to the Player is
        // read from the started server.
        StartServer(settings ?? Fast());
        Player.SceneBuilder.Load(new[] { "--port", Server.Port.ToString() }.Concat(args).ToArray());
    }

    public static ServerSettings Fast()
    {
        // Port 0 lets the server take a free port, and the short timers keep the waits in seconds.
        // Each call returns a fresh object, so callers can change its fields freely.
        return new ServerSettings { Port = 0, DecisionTime = 4, PauseBetweenHands = 2, BuyinTimer = 3, RatTime = 60 };
    }

    public void StartServer(ServerSettings settings)
    {
        Server = new GameServer(settings);
        Server.Start();
    }

    public ClientManager Manager
    {
        get { return GameObject.Find("GameManager").GetComponent<ClientManager>(); }
    }

    /// <summary>
    /// Returns false if the condition is still false when the timeout in seconds runs out, so
    /// callers wrap the call in Assert.True.
    /// </summary>
    public static bool Until(Func<bool> condition, float timeout = 10)
    {
        return Engine.RunUntil(condition, timeout);
    }

    public static void RunFor(float seconds)
    {
        Engine.RunFor(seconds);
    }

    public static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    public static string Text(string path)
    {
        GameObject go = GameObject.Find(path);
        // Null when nothing is found at the path; otherwise the text of the first Text component
        // on the object or its children.
        return go == null ? null : go.GetComponentInChildren<Text>().text;
    }

    public static bool Shows(string path)
    {
        return GameObject.Find(path) != null;
    }

    public static void Click(string path)
    {
        ConsoleScreen.Click(path);
    }

    public static void Type(string path, string text)
    {
        ConsoleScreen.Type(path, text);
    }

    public static string Log()
    {
        string file = Path.Combine(Application.persistentDataPath, "Player.log");
        return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
    }

    /// <summary>
    /// Starts the Player anew on the same data folder, as a second run of the program would.
    /// </summary>
    public void Restart(params string[] args)
    {
        Engine.Quit();
        Engine.Reset();
        // Folder is set again after the reset, so the second run reads the data the first run
        // saved.
        Application.persistentDataPath = Folder;
        Player.SceneBuilder.Load(new[] { "--port", Server.Port.ToString() }.Concat(args).ToArray());
        Assert.True(Until(() => Text("ConnectionText") == "CONNECTED"));
    }

    public static void FillRegistration(string name, string password, string password2, string email, string firstname)
    {
        Type("RegUsernameField", name);
        Type("RegPasswordField", password);
        Type("RegPassword2Field", password2);
        Type("RegEmailField", email);
        Type("RegFirstnameField", firstname);
        Click("RegButton");
    }

    /// <summary>
    /// Signs a new user up through the registration panel, then logs in as them.
    /// </summary>
    public static void SignUpAndLogIn(string name, bool remember = false)
    {
        Assert.True(Until(() => Text("ConnectionText") == "CONNECTED"));
        Click("CreateAccountButton");
        // Every sign-up uses the same password, which LogIn then repeats, and an email built from
        // the name so that each name gets its own.
        FillRegistration(name, "password", "password", name + "@example.org", "Player");
        Assert.True(Until(() => Shows("LoginPanel")));
        LogIn(name, "password", remember);
        Assert.True(Until(() => Shows("Lobby")));
    }

    public static void LogIn(string name, string password, bool remember = false)
    {
        Type("LoginUsernameField", name);
        Type("LoginPasswordField", password);
        if (remember)
        {
            Click("LoginRememberToggle");
        }
        Click("LoginButton");
    }

    public Bot NewBot(string name)
    {
        Bot bot = new Bot(Server.Port, name);
        bots.Add(bot);
        return bot;
    }

    public void Dispose()
    {
        // The engine quits first and the server stops last, so the Player and the bots disconnect
        // before the server goes away. The folder is deleted recursively at the end.
        Engine.Quit();
        Engine.Reset();
        foreach (Bot bot in bots)
        {
            bot.Client.Shutdown("bye");
        }
        Server.Stop();
        Directory.Delete(Folder, true);
    }
}
