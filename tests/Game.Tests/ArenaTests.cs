// Tests of the online arena: the game against a second player (a plain client of the game server
// stand-in), the fallback to the AI, and a dropped link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ArenaTests : IDisposable
    {
        private readonly GameServer.Server _server = new GameServer.Server(0, 0, 10);
        private readonly CloudTests.CloudRun _cloud = new CloudTests.CloudRun();
        private readonly Play _play;
        private Player _bot;

        /// <summary>The other player: signs in, answers pings and reconnect checks as a game does, keeps what it gets.</summary>
        private sealed class Player : IDisposable
        {
            private readonly TcpClient _tcp;
            private readonly StringBuilder _text = new StringBuilder();
            public readonly List<JsonElement> Got = new List<JsonElement>();
            public readonly Dictionary<(int r, int c), int> Units = new Dictionary<(int, int), int>();

            public Player(int port)
            {
                _tcp = new TcpClient("127.0.0.1", port);
                Send("signin", new { code = "bot", id_network = "0" }, "User");
            }

            public void Send(string method, object parameters, string plugin = "Game")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { plugin, method, @params = parameters, sid = "" }) + "^");
                _tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            public void Poll()
            {
                while (_tcp.Connected && _tcp.Available > 0)
                {
                    byte[] bytes = new byte[_tcp.Available];
                    _text.Append(Encoding.UTF8.GetString(bytes, 0, _tcp.GetStream().Read(bytes, 0, bytes.Length)));
                }
                int end;
                while ((end = _text.ToString().IndexOf('^')) >= 0)
                {
                    JsonElement packet = JsonDocument.Parse(_text.ToString(0, end)).RootElement.Clone();
                    _text.Remove(0, end + 1);
                    Got.Add(packet);
                    string method = packet.GetProperty("method").GetString();
                    if (method == "arrange")
                    {
                        foreach (JsonElement unit in packet.GetProperty("units").EnumerateArray())
                        {
                            Units[(unit.GetProperty("r").GetInt32(), unit.GetProperty("c").GetInt32())] = unit.GetProperty("unit").GetInt32();
                        }
                    }
                    if (method == "message" && packet.GetProperty("params").TryGetProperty("request", out _))
                    {
                        Send("message", new { type = packet.GetProperty("params").GetProperty("type").GetString(), responce = "true" });
                    }
                }
            }

            public bool Has(string method, string text = "") => Got.Any(p => p.GetProperty("method").GetString() == method && p.GetRawText().Contains(text));

            public void Dispose() => _tcp.Close();
        }

        public ArenaTests()
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + _server.Port);
            _play = new Play("MainMobile", ("gameWasPlayed", "true"), ("playersRace", "0"));
            _play.Run(1f);
        }

        public void Dispose()
        {
            _bot?.Dispose();
            _server.Stop();
            _cloud.Dispose();
        }

        /// <summary>Frames, with the time a socket needs between them, until DONE holds.</summary>
        private void Until(Func<bool> done, float seconds = 10f)
        {
            for (float t = 0; t < seconds && !done(); t += 1f / 30f)
            {
                Thread.Sleep(1);
                _bot?.Poll();
                _play.Run(1f / 30f);
            }
            Assert.True(done(), string.Join("\n", _play.Log.ToArray().TakeLast(12)));
        }

        private bool Received(string text) => _play.Log.ToArray().Any(l => l.StartsWith("Network::OnReceive") && l.Contains(text));

        private int Count(string text) => _play.Log.ToArray().Count(l => l.StartsWith("Network::OnReceive") && l.Contains(text));

        /// <summary>The arena from the main menu, and the other player joining it.</summary>
        private void Pair()
        {
            _play.Do("call OnClickArenaButton");
            Until(() => Received("\"method\":\"fight\""));
            _bot = new Player(_server.Port);
            _bot.Send("fight", new { race = "1" });
            // The game handles the packet on the socket's thread: its last army, the opponent's, stands when it is done.
            Until(() => Received("\"method\":\"arrange\"") && _bot.Has("arrange") && UnitAt(1, 1) != null);
        }

        /// <summary>The game's move by two taps, answered by the server.</summary>
        private void Move(int c1, int r1, int c2, int r2)
        {
            int replies = Count("\"method\":\"stroke\"");
            _play.Do("press Cell(" + c1 + "." + r1 + ")");
            _play.Do("press Cell(" + c2 + "." + r2 + ")");
            Until(() => Count("\"method\":\"stroke\"") > replies);
            _play.Run(3f);
        }

        /// <summary>The other player's move of its unit at (R1, C1) of its own view, or its pass.</summary>
        private void BotMove(int r1, int c1, int r2, int c2)
        {
            int notes = Count("\"method\":\"stroke\"");
            _bot.Send("stroke", new { r1, c1, r2, c2 });
            Until(() => Count("\"method\":\"stroke\"") > notes);
            _play.Run(3f);
        }

        private void BotPass()
        {
            int notes = Count("\"method\":\"timerOver\"");
            _bot.Send("timerOver", new { });
            Until(() => Count("\"method\":\"timerOver\"") > notes);
            _play.Run(1f);
        }

        private Unit UnitAt(int c, int r) => Grid.GetInstance().GetCellByCoordinates(new Vector2(c, r)).unit;

        /// <summary>
        /// A whole arena match: paired, a swap and a re-deal, Ready; attacks won and lost, a tie
        /// and its re-fight, the hole, fireballs both ways, chat both ways, a pass and a time over; the king
        /// taken, the win shown with the coins for kills and counted.
        /// </summary>
        [Fact]
        public void AWholeMatchAgainstAnotherPlayer()
        {
            Pair();
            _play.Do("press Cell(1.6)");
            _play.Do("press Cell(2.6)");
            Until(() => Received("\"method\":\"switchUnits\",\"status\":200"));
            _play.Do("call OnClickShuffleButton 1");
            Until(() => Count("\"method\":\"arrange\"") == 2);
            _play.Do("call OnClickReadyButton 1");
            _bot.Send("start", new { });
            Until(() => Received("\"round\":\"begin\",\"turn\":2"));
            _play.Run(1f);
            BotPass();
            Assert.True(Find<OnlinePlayerController>().IsPlayersTurn());

            // Scissors take paper: the paper dies and pays 100 coins.
            Move(2, 5, 2, 4);
            BotMove(5, 6, 4, 6);
            Move(2, 4, 2, 3);
            Assert.True(Received("\"result\":\"win\""));
            Assert.Equal(1100, UserStorageComponent.GetInstance().GetMoneyCount());
            BotPass();
            // Stone loses to paper, whose class shows.
            Move(3, 5, 3, 4);
            BotMove(5, 5, 4, 5);
            Move(3, 4, 3, 3);
            Assert.True(Received("\"result\":\"lose\",\"win_type\":\"3\""));
            Assert.Null(UnitAt(3, 4));
            Assert.Equal(Unit.UNIT_CLASS_PAPER, UnitAt(3, 3).unitClass);
            BotPass();
            // Paper meets paper: both choose again, scissors against stone, and stone wins.
            Move(6, 5, 6, 4);
            BotMove(5, 2, 4, 2);
            Move(6, 4, 6, 3);
            Assert.True(Find<OnlinePlayerController>().tiePanel.IsOpened());
            _play.Do("press Scissors");
            Until(() => _bot.Has("opponentTie"));
            _bot.Send("stroke", new { tie = 2 });
            Until(() => Received("\"result\":\"lose\",\"win_type\":\"1\",\"turn\":2"));
            _play.Run(4f);
            Assert.Null(UnitAt(6, 4));
            BotPass();
            // The hole swallows the scissors.
            Move(4, 5, 4, 4);
            BotPass();
            Move(4, 4, 4, 3);
            BotPass();
            Move(4, 3, 4, 2);
            Assert.True(Received("\"result\":\"lose\",\"win_type\":\"5\""));
            _play.Run(2f);
            Assert.Null(UnitAt(4, 3));

            // Chat both ways, a fireball from the cloud's stock, a pass and a time over.
            _bot.Send("message", new { type = "chat", text = "Good luck!" });
            Until(() => _play.Shows("Good luck!"));
            BotPass();
            _play.Do("press PlayerAvatar");
            _play.Run(0.5f);
            _play.Do("press PhraseHello");
            Until(() => _bot.Has("message", "Hello!"));
            _play.Do("call OnClickFireballButton");
            _play.Do("press Cell(5.1)");
            Until(() => Received("\"method\":\"magic\",\"status\":200") && _bot.Has("magic", "fireball"));
            _play.Run(3f);
            Assert.Equal(2, UserStorageComponent.GetInstance().GetProductCount("magic_fireball"));
            int Passes() => _bot.Got.Count(p => p.GetRawText() == "{\"plugin\":\"Game\",\"method\":\"timerOver\"}");
            int passes = Passes();
            _play.Do("press Pass");
            Until(() => Passes() == passes + 1);
            // The other player's fireball burns the game's unit.
            Assert.NotNull(UnitAt(7, 6));
            _bot.Send("magic", new { name = "fireball", r1 = 1, c1 = 1 });
            Until(() => Received("\"name\":\"fireball\""));
            _play.Run(3f);
            Assert.Null(UnitAt(7, 6));
            BotPass();
            Until(() => Passes() == passes + 2, 40f);
            BotPass();

            // The king falls: the win shows after its delay, with the coins, and is counted.
            Move(1, 5, 1, 4);
            BotPass();
            Move(1, 4, 1, 3);
            BotPass();
            Move(1, 3, 1, 2);
            Assert.True(Received("\"result\":\"finish\""));
            Until(() => _bot.Has("stroke", "finish"));
            _play.Run(11f);
            Assert.True(_play.Shows("Title: You") && _play.Shows("SubTitle:   Win"));
            Assert.Equal(1, UserStorageComponent.GetInstance().GetProductCount("win_cnt"));
        }

        /// <summary>Paired, both ready, and the other player's first turn passed to the game.</summary>
        private void Start()
        {
            Pair();
            _play.Do("call OnClickReadyButton 1");
            _bot.Send("start", new { });
            Until(() => Received("\"round\":\"begin\""));
            _play.Run(1f);
            if (!Find<OnlinePlayerController>().IsPlayersTurn())
            {
                BotPass();
            }
        }

        /// <summary>Leave Battle? Yes: the game has lost, and the other player hears of it.</summary>
        [Fact]
        public void SurrenderLosesTheMatch()
        {
            Start();
            _play.Do("press Surrender");
            Assert.True(_play.Shows("Leave Battle?"));
            _play.Do("press Yes");
            Until(() => _bot.Has("surrender") && _play.Shows("SubTitle:   Lost"));
            Assert.Equal(1, UserStorageComponent.GetInstance().GetProductCount("lose_cnt"));
        }

        /// <summary>
        /// Alone for 15 s, the arena gives up the server and plays the emulator's match against the AI.
        /// </summary>
        [Fact]
        public void AloneTheArenaFallsBackToAMatchAgainstTheAI()
        {
            _play.Do("call OnClickArenaButton");
            Until(() => Received("\"method\":\"fight\""));
            Until(() => Application.loadedLevelName == "MultiplayerEmulatorMobile", 20f);
            Assert.Equal(5, PlayerPrefs.GetInt("EMULATOR"));
            PlayerPrefs.SetInt("archieve_boss_levels", 1);
            _play.Run(2f);
            Assert.NotNull(Find<ChatEmulator>());
            _play.Do("call OnClickReadyButton 1");
            Until(() => _play.Log.ToArray().Contains("SinglePlayerController::MakeAiMove"), 40f);
        }

        /// <summary>
        /// The game's link goes silent: it finds out, connects again and replays what the other
        /// player did meanwhile, and the match goes on; twice, with one request each time. Then the
        /// other player leaves for good: "Opponent left", and the win, no coins earned and so no bonus.
        /// </summary>
        [Fact]
        public void ADroppedLinkComesBackAndTheMatchGoesOn()
        {
            Start();
            Move(2, 5, 2, 4);
            _server.Cut(SystemInfo.deviceUniqueIdentifier);
            _bot.Send("stroke", new { r1 = 5, c1 = 6, r2 = 4, c2 = 6 });
            Until(() => _bot.Has("message", "reconnectStatus"), 40f);
            Assert.True(Received("\"method\":\"reconnect\",\"status\":200"));
            Assert.True(Received("\"history\":[{\"plugin\":\"Game\",\"method\":\"stroke\",\"position\":{\"r1\":2,\"c1\":2,\"r2\":3,\"c2\":2}"));
            Until(() => Count("\"reconnectStatus\",\"responce\"") == 1);
            _play.Run(3f);
            Assert.NotNull(UnitAt(2, 3));
            Assert.Null(Find<Game.UI.Dialog>());
            Move(2, 4, 1, 4);
            Assert.NotNull(UnitAt(1, 4));

            BotPass();
            Move(3, 5, 3, 4);
            _server.Cut(SystemInfo.deviceUniqueIdentifier);
            Until(() => Count("\"reconnectStatus\",\"responce\"") == 2, 40f);
            Assert.Equal(2, _play.Log.ToArray().Count(l => l.StartsWith("Network::Send") && l.Contains("getPlayerInfo")));

            _bot.Dispose();
            Until(() => _play.Shows("Opponent   Left"), 15f);
            Assert.Equal(1, UserStorageComponent.GetInstance().GetProductCount("win_cnt"));
            Assert.Null(GameObject.Find("BonusButton"));
        }

        /// <summary>The test as the game server: the arena's link to it, once the game has connected.</summary>
        private Socket Serve()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            _play.Do("call OnClickArenaButton");
            Until(listener.Pending);
            Socket server = listener.AcceptSocket();
            listener.Stop();
            return server;
        }

        /// <summary>
        /// The packet handling under the match, with the test as the game server: the packets of one
        /// read are each handled, a method with no handler is passed over, a re-deal gives the units
        /// standing there their new classes, a packet split over two reads is handled whole, and a status of 400 or
        /// more or an error key ends in the error dialog.
        /// </summary>
        [Fact]
        public void PacketsOfOneReadAreEachHandledAndAServerErrorEndsInTheDialog()
        {
            using Socket server = Serve();
            void Send(params string[] packets) => server.Send(Encoding.UTF8.GetBytes(string.Join("^", packets) + "^"));
            string Arrange(int a, int b) => "{\"plugin\":\"Game\",\"method\":\"arrange\",\"units\":[{\"r\":6,\"c\":1,\"unit\":" + a + "},{\"r\":6,\"c\":2,\"unit\":" + b + "}]}";
            Send("{\"plugin\":\"User\",\"method\":\"signin\",\"status\":200,\"sid\":\"S1\"}", "{\"plugin\":\"Game\",\"method\":\"unknown\"}",
                "{\"plugin\":\"Game\",\"method\":\"join\",\"player\":1,\"race\":\"1\"}", Arrange(1, 2));
            Until(() => UnitAt(2, 6) != null);
            Assert.Contains(_play.Log.ToArray(), l => l.StartsWith("Network::OnReceive") && l.Contains("unknown") && l.Contains("arrange"));
            Assert.Contains(_play.Log.ToArray(), l => l.StartsWith("Network::Send") && l.Contains("\"fight\""));
            Unit first = UnitAt(1, 6);
            Send(Arrange(3, 1));
            Until(() => UnitAt(1, 6).unitClass == Unit.UNIT_CLASS_PAPER);
            Assert.Same(first, UnitAt(1, 6));
            Assert.Equal(Unit.UNIT_CLASS_SCISSORS, UnitAt(2, 6).unitClass);

            // A packet that two reads bring, cut inside a character.
            byte[] failure = Encoding.UTF8.GetBytes("{\"plugin\":\"Game\",\"method\":\"stroke\",\"status\":500,\"message\":\"Server failuré\"}^");
            server.Send(failure, 0, failure.Length - 4, SocketFlags.None);
            Until(() => _play.Log.ToArray().Any(l => l.StartsWith("Network::OnReceive [{\"plugin\":\"Game\",\"method\":\"stroke\"")));
            server.Send(failure, failure.Length - 4, 4, SocketFlags.None);
            Until(() => _play.Shows("Server failuré."));
            Send("{\"error\":\"Bad packet\",\"code\":7}");
            Until(() => _play.Shows("Bad packet."));
        }

        /// <summary>The other player's link goes silent for good: the win panel, a win counted, and one fight completed.</summary>
        [Fact]
        public void TheOtherPlayerGoneSilentIsAWinCountedOnce()
        {
            Start();
            int completes = 0;
            Find<OnlinePlayerController>().AddListener(Game.SceneController.EVENT_ON_COMPLETE_ARENA_FIGHT, e => completes++);
            _server.Cut("bot");
            Until(() => _play.Log.Contains("OnlinePlayerController::HandleOpponentInternetProblem"), 90f);
            _play.Run(1f);
            Assert.Equal((1, 0), (UserStorageComponent.GetInstance().GetProductCount("win_cnt"), UserStorageComponent.GetInstance().GetProductCount("lose_cnt")));
            Assert.Equal(1, completes);
        }

        /// <summary>A lost attack whose answer has no unit class to show still ends the attack and passes the turn.</summary>
        [Fact]
        public void ALostAttackWithoutAWinTypeStillEndsTheAttackAndPassesTheTurn()
        {
            using Socket server = Serve();
            void Send(params string[] packets) => server.Send(Encoding.UTF8.GetBytes(string.Join("^", packets) + "^"));
            Send("{\"plugin\":\"User\",\"method\":\"signin\",\"status\":200,\"sid\":\"S1\"}",
                "{\"plugin\":\"Game\",\"method\":\"join\",\"player\":1,\"race\":\"1\"}",
                "{\"plugin\":\"Game\",\"method\":\"arrange\",\"units\":[{\"r\":3,\"c\":1,\"unit\":1},{\"r\":6,\"c\":2,\"unit\":4}]}");
            Until(() => UnitAt(1, 3) != null && UnitAt(1, 2) != null);
            _play.Do("call OnClickReadyButton 1");
            Send("{\"plugin\":\"Game\",\"method\":\"start\",\"round\":\"begin\",\"turn\":1}");
            OnlinePlayerController controller = Find<OnlinePlayerController>();
            Until(() => controller.IsPlayersTurn());
            _play.Run(1f);
            _play.Do("press Cell(1.3)");
            _play.Do("press Cell(1.2)");
            Until(() => _play.Log.Any(l => l.StartsWith("Network::Send") && l.Contains("\"stroke\"")));
            Send("{\"plugin\":\"Game\",\"method\":\"stroke\",\"status\":200,\"result\":\"lose\"}");
            Until(() => !controller.IsPlayersTurn(), 5f);
            _play.Run(3f);
            Assert.Null(UnitAt(1, 3));
            Assert.DoesNotContain(_play.Log, l => l.StartsWith("Exception"));
        }

        private T Find<T>() where T : UnityEngine.Object => _play.Find<T>();
    }
}
