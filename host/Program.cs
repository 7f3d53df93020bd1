// The start: plays the engine's part for the game. It builds scenes and prefabs from its tables,
// runs frames in real time and reads commands, one a line, from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using StandIn;

namespace Host
{
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            string scene = "MainMobile";
            foreach (string arg in args)
            {
                if (!arg.StartsWith("-"))
                {
                    scene = arg;
                }
            }
            string home = Environment.GetEnvironmentVariable("GAME_HOME")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-host");
            Directory.CreateDirectory(home);
            Engine.PlayerPrefsPath = Environment.GetEnvironmentVariable("GAME_PREFS") ?? Path.Combine(home, "playerprefs.json");
            Engine.PersistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(home, "data");
            // Each PlayerPrefs file is a device of its own, so two starts on this machine are two players.
            Engine.DeviceId += "-" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Engine.PlayerPrefsPath))).Substring(0, 8).ToLowerInvariant();
            Tables.Install();
            // GAME_PUSH: a push message (its JSON) the game is started with, as by a tap on its notification.
            if (Environment.GetEnvironmentVariable("GAME_PUSH") != null)
            {
                AndroidPushMessagesImplementor.DeliverMessage(Environment.GetEnvironmentVariable("GAME_PUSH"));
            }
            Engine.LoadScene(scene);
            Run(new Commands(), System.Console.In);
            Engine.Quit();
            return 0;
        }

        /// <summary>Runs frames in real time and the commands read from input, until quit or end of input.</summary>
        public static void Run(Commands commands, TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();
            Stopwatch clock = Stopwatch.StartNew();
            double next = 0;
            while (!Engine.QuitRequested)
            {
                Frame(clock, ref next);
                string command;
                if (lines.TryTake(out command))
                {
                    float wait = commands.Execute(command);
                    double until = clock.Elapsed.TotalSeconds + wait;
                    while (clock.Elapsed.TotalSeconds < until && !Engine.QuitRequested)
                    {
                        Frame(clock, ref next);
                    }
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
        }

        private static void Frame(Stopwatch clock, ref double next)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now < next)
            {
                Thread.Sleep(TimeSpan.FromSeconds(next - now));
            }
            next = Math.Max(next, now) + FrameTime;
            Engine.Step(FrameTime);
        }
    }
}
