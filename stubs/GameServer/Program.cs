// Stand-in of the PvP game server: the start. Serves the game and the invite service on 127.0.0.1.
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 2010, invitePort = 2011;
            int? seed = null;
            string cloud = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--invite-port": invitePort = int.Parse(args[++i]); break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    case "--cloud": cloud = args[++i]; break;
                }
            }
            Server server = new Server(port, invitePort, seed);
            if (cloud != null)
            {
                // An invite names the players as the cloud stand-in at that address knows them.
                server.FindUser = code => CloudUser(cloud, code);
            }
            Console.WriteLine("game server on 127.0.0.1:" + server.Port + ", invite service on 127.0.0.1:" + server.InvitePort);
            // "cut CODE" on standard input: that player's link goes silent both ways, as when the
            // player's network drops, until the player's game closes the connection.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2);
                if (words.Length == 2 && words[0] == "cut")
                {
                    Console.WriteLine(server.Cut(words[1]) ? "cut " + words[1] : "no player " + words[1]);
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static (string id, string name) CloudUser(string cloud, string code)
        {
            try
            {
                using HttpClient http = new HttpClient();
                JsonElement user = JsonDocument.Parse(http.GetStringAsync(cloud.TrimEnd('/') + "/server/user/" + Uri.EscapeDataString(code) + "/").Result).RootElement;
                return (user.GetProperty("id").GetString(), user.GetProperty("name").GetString());
            }
            catch (Exception)
            {
                return (code, "");
            }
        }
    }
}
