// Part of the stand-in for the game server: the console program that runs it.

using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace PokerServer
{
    public static class Program
    {
        private const string usage = "Usage: PokerServer [--port N] [--version V] [--decision-time S] [--pause S] "
            + "[--buyin-timer S] [--rat-time S] [--timebank S] [--credits N]";

        public static int Main(string[] args)
        {
            ServerSettings settings = new ServerSettings();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port":
                            settings.Port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--version":
                            settings.Version = args[++i];
                            break;
                        case "--decision-time":
                            settings.DecisionTime = float.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--pause":
                            settings.PauseBetweenHands = float.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--buyin-timer":
                            settings.BuyinTimer = float.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--rat-time":
                            settings.RatTime = float.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--timebank":
                            settings.Timebank = int.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--credits":
                            settings.StartingCredits = double.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        default:
                            throw new ArgumentException("Unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.Error.WriteLine(e is IndexOutOfRangeException ? "Missing value for " + args[args.Length - 1] : e.Message);
                Console.Error.WriteLine(usage);
                return 2;
            }

            GameServer server = new GameServer(settings);
            server.Start();
            Console.WriteLine("PokerServer listening on port " + server.Port + " (accepts client version " + settings.Version + ")");

            ManualResetEventSlim stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            }))
            {
                stop.Wait();
            }

            server.Stop();
            Console.WriteLine("PokerServer stopped");
            return 0;
        }
    }
}
