extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using server::PokerServer;

/// <summary>
/// One test's world: the server stand-in in-process on a free port and the Player's scene on it.
/// </summary>
public sealed class Game : IDisposable
{
    public GameServer Server;
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "pokerapp-" + Guid.NewGuid().ToString("N"));
    private readonly List<Bot> bots = new List<Bot>();

    public Game(ServerSettings settings = null, params string[] args)
    {
        Engine.Reset();
        Directory.CreateDirectory(Folder);
        Application.persistentDataPath = Folder;
        StartServer(settings ?? Fast());
        Player.SceneBuilder.Load(new[] { "--port", Server.Port.ToString() }.Concat(args).ToArray());
    }

    public static ServerSettings Fast()
    {
        return new ServerSettings { Port = 0, DecisionTime = 4, PauseBetweenHands = 1, BuyinTimer = 3, RatTime = 60 };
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

    public static bool Until(Func<bool> condition, float timeout = 10)
    {
        return Engine.RunUntil(condition, timeout);
    }

    public static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    public static string Text(string path)
    {
        GameObject go = GameObject.Find(path);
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

    public Bot NewBot(string name)
    {
        Bot bot = new Bot(Server.Port, name);
        bots.Add(bot);
        return bot;
    }

    public void Dispose()
    {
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
