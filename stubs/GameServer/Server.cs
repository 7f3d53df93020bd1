// Stand-in of the PvP game server: signs players in, pairs them into rooms, deals the armies and
// decides the fights from them, relays the rest to the opponent; and the invite service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    /// <summary>One client connection: '^'-ended UTF-8 JSON both ways.</summary>
    public class Conn
    {
        public readonly Socket Socket;
        public Player Player;
        public bool Muted;
        public bool Closed;

        public Conn(Socket socket)
        {
            Socket = socket;
        }

        public void Send(object packet)
        {
            if (Closed || Muted)
            {
                return;
            }
            try
            {
                Socket.Send(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(packet) + "^"));
            }
            catch (Exception)
            {
            }
        }
    }

    public class Player
    {
        public string Code, Sid, Race, Plugin = "Game", Friend;
        public Conn Conn;
        public Room Room;
        public int Index;

        public bool Online => Conn != null && !Conn.Closed && !Conn.Muted;
    }

    /// <summary>A match: the board in player 1's frame, rows 1-6 and columns 1-7.</summary>
    public class Room
    {
        public string Id;
        public readonly Player[] P = new Player[3];
        public readonly int[,] Cls = new int[7, 8], Own = new int[7, 8];
        public readonly bool[] Ready = new bool[3];
        public readonly int[] Fetched = new int[3];
        public readonly int[] Tie = new int[3];
        public int Turn, TieAttacker, TieR1, TieC1, TieR2, TieC2, LastId;
        public bool Started, Over;
        public readonly List<(int id, int to, Dictionary<string, object> packet)> History = new List<(int, int, Dictionary<string, object>)>();
    }

    public class Server
    {
        private readonly object _gate = new object();
        private readonly TcpListener _game, _invite;
        private readonly Random _random;
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
        private readonly Dictionary<string, Conn> _registered = new Dictionary<string, Conn>();
        private int _counter;

        public int Port => ((IPEndPoint)_game.LocalEndpoint).Port;
        public int InvitePort => ((IPEndPoint)_invite.LocalEndpoint).Port;

        /// <summary>Social code of a player -> (cloud id, name) for the invite; by default the code and an empty name.</summary>
        public Func<string, (string id, string name)> FindUser = code => (code, "");

        public Server(int port, int invitePort, int? seed = null)
        {
            _random = seed.HasValue ? new Random(seed.Value) : new Random();
            _game = new TcpListener(IPAddress.Loopback, port);
            _invite = new TcpListener(IPAddress.Loopback, invitePort);
            _game.Start();
            _invite.Start();
            Accept(_game, Handle);
            Accept(_invite, HandleInvite);
        }

        public void Stop()
        {
            _game.Stop();
            _invite.Stop();
            lock (_gate)
            {
                foreach (Player player in _players.Values.Where(p => p.Conn != null))
                {
                    player.Conn.Socket.Close();
                }
                foreach (Conn conn in _registered.Values)
                {
                    conn.Socket.Close();
                }
            }
        }

        /// <summary>The player's link goes silent both ways, as when its network drops.</summary>
        public bool Cut(string codeOrSid)
        {
            lock (_gate)
            {
                Player player = _players.Values.FirstOrDefault(p => p.Code == codeOrSid || p.Sid == codeOrSid);
                if (player == null || player.Conn == null)
                {
                    return false;
                }
                player.Conn.Muted = true;
                return true;
            }
        }

        private void Accept(TcpListener listener, Action<Conn, JsonElement> handle)
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Socket socket;
                    try
                    {
                        socket = listener.AcceptSocket();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread reader = new Thread(() => Read(new Conn(socket), handle));
                    reader.IsBackground = true;
                    reader.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Read(Conn conn, Action<Conn, JsonElement> handle)
        {
            Decoder decoder = Encoding.UTF8.GetDecoder();
            byte[] bytes = new byte[8192];
            char[] chars = new char[8192];
            StringBuilder text = new StringBuilder();
            while (true)
            {
                int count;
                try
                {
                    count = conn.Socket.Receive(bytes);
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count == 0)
                {
                    break;
                }
                text.Append(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));
                int end;
                while ((end = text.ToString().IndexOf('^')) >= 0)
                {
                    string message = text.ToString(0, end);
                    text.Remove(0, end + 1);
                    if (message.Trim().Length == 0 || conn.Muted)
                    {
                        continue;
                    }
                    lock (_gate)
                    {
                        try
                        {
                            using (JsonDocument json = JsonDocument.Parse(message))
                            {
                                handle(conn, json.RootElement.Clone());
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("bad message " + message + ": " + e.Message);
                        }
                    }
                }
            }
            conn.Socket.Close();
            lock (_gate)
            {
                conn.Closed = true;
                Dropped(conn);
            }
        }

        // ---------------------------------------------------------------- the game's packets

        private void Handle(Conn conn, JsonElement message)
        {
            string method = Str(message, "method");
            JsonElement p = message.TryGetProperty("params", out JsonElement found) ? found : default;
            if (method == "signin")
            {
                SignIn(conn, Str(p, "code"));
                return;
            }
            Player player = conn.Player;
            if (player == null)
            {
                conn.Send(new Dictionary<string, object> { ["plugin"] = Str(message, "plugin"), ["method"] = method, ["status"] = 401, ["message"] = "Not signed in" });
                return;
            }
            Room room = player.Room;
            int me = player.Index;
            switch (method)
            {
                case "fight": Fight(player, Str(message, "plugin"), Str(p, "race"), Str(p, "id_social_friend")); return;
                case "reconnect": Reconnect(player, Str(p, "id_room")); return;
            }
            if (room == null || room.P[1] == null || room.P[2] == null)
            {
                return;
            }
            Player other = room.P[3 - me];
            switch (method)
            {
                case "arrange":
                    if (!room.Ready[me])
                    {
                        Deal(room, me);
                    }
                    break;
                case "switchUnits":
                    if (!room.Ready[me])
                    {
                        (int r1, int c1) = Frame(me, Num(p, "r1"), Num(p, "c1"));
                        (int r2, int c2) = Frame(me, Num(p, "r2"), Num(p, "c2"));
                        if (room.Own[r1, c1] == me && room.Own[r2, c2] == me)
                        {
                            (room.Cls[r1, c1], room.Cls[r2, c2]) = (room.Cls[r2, c2], room.Cls[r1, c1]);
                        }
                    }
                    Reply(player, "switchUnits", new Dictionary<string, object>());
                    break;
                case "start":
                    room.Ready[me] = true;
                    if (!room.Ready[3 - me])
                    {
                        player.Conn?.Send(Packet(player, "start", ("round", "wait")));
                    }
                    else if (!room.Started)
                    {
                        room.Started = true;
                        room.Turn = _random.Next(1, 3);
                        foreach (Player each in new[] { player, other })
                        {
                            each.Conn?.Send(Packet(each, "start", ("round", "begin"), ("turn", room.Turn)));
                        }
                    }
                    break;
                case "stroke":
                    if (p.ValueKind == JsonValueKind.Object && p.TryGetProperty("tie", out JsonElement tie))
                    {
                        TieChoice(room, me, Num(tie));
                    }
                    else
                    {
                        Stroke(room, me, Num(p, "r1"), Num(p, "c1"), Num(p, "r2"), Num(p, "c2"));
                    }
                    break;
                case "magic":
                    Magic(room, me, p);
                    break;
                case "timerOver":
                    room.Turn = 3 - me;
                    Reply(player, "timerOver", new Dictionary<string, object> { ["sid"] = player.Sid });
                    Notify(room, 3 - me, Packet(other, "timerOver"));
                    break;
                case "surrender":
                    room.Over = true;
                    Reply(player, "surrender", new Dictionary<string, object>());
                    Notify(room, 3 - me, Packet(other, "surrender"));
                    break;
                case "message":
                    if (Str(p, "type") == "change_turn")
                    {
                        room.Turn = 3 - me;
                    }
                    Notify(room, 3 - me, Packet(other, "message", ("params", p)));
                    break;
                case "history":
                    History(room, player, p);
                    break;
                case "getPlayerInfo":
                    Reply(player, "getPlayerInfo", new Dictionary<string, object> { ["turn"] = room.Turn == me ? "self" : "opponent" });
                    break;
            }
        }

        /// <summary>The same sid for the same code, so a reconnecting game keeps its session.</summary>
        private void SignIn(Conn conn, string code)
        {
            if (!_players.TryGetValue(code, out Player player))
            {
                player = _players[code] = new Player { Code = code, Sid = "S" + ++_counter };
            }
            if (player.Conn != null && player.Conn != conn)
            {
                player.Conn.Player = null;
                player.Conn.Socket.Close();
            }
            player.Conn = conn;
            conn.Player = player;
            conn.Send(new Dictionary<string, object> { ["plugin"] = "User", ["method"] = "signin", ["status"] = 200, ["sid"] = player.Sid });
        }

        /// <summary>
        /// Arena: pairs with a player who waits; else opens a room and waits. Social: pairs when each
        /// one names the other; else opens a room and invites the friend.
        /// </summary>
        private void Fight(Player player, string plugin, string race, string friend)
        {
            Leave(player);
            player.Plugin = string.IsNullOrEmpty(plugin) ? "Game" : plugin;
            player.Race = race;
            player.Friend = string.IsNullOrEmpty(friend) ? null : friend;
            Room room = _rooms.Values.FirstOrDefault(r => r.P[2] == null && !r.Over && r.P[1].Online && r.P[1] != player
                && (player.Friend == null ? r.P[1].Friend == null : r.P[1].Friend == player.Code && player.Friend == r.P[1].Code));
            if (room == null)
            {
                room = new Room { Id = "R" + ++_counter };
                _rooms[room.Id] = room;
                Seat(room, player, 1);
                if (player.Friend == null)
                {
                    Reply(player, "fight", new Dictionary<string, object> { ["id_room"] = room.Id });
                    return;
                }
                Reply(player, "invite", new Dictionary<string, object> { ["id_room"] = room.Id });
                (string to, string name) = FindUser(player.Friend);
                (string from, string inviter) = FindUser(player.Code);
                if (_registered.TryGetValue(to, out Conn invitee))
                {
                    invitee.Send(new Dictionary<string, object> { ["type"] = "invite", ["to"] = to, ["from"] = from, ["name"] = inviter, ["id_social_friend"] = player.Code });
                }
                return;
            }
            Seat(room, player, 2);
            Reply(player, "fight", new Dictionary<string, object> { ["id_room"] = room.Id });
            foreach (int i in new[] { 1, 2 })
            {
                Player each = room.P[i];
                each.Conn.Send(Packet(each, "join", ("id_room", room.Id), ("player", i), ("race", room.P[3 - i].Race)));
                Deal(room, i);
            }
        }

        private void Seat(Room room, Player player, int index)
        {
            room.P[index] = player;
            player.Room = room;
            player.Index = index;
        }

        /// <summary>A new fight leaves the player's old room; a room left before its match is closed.</summary>
        private void Leave(Player player)
        {
            Room room = player.Room;
            player.Room = null;
            if (room != null && !room.Over)
            {
                room.Over = true;
                _rooms.Remove(room.Id);
            }
        }

        /// <summary>
        /// The player's 14 units on its own two rows: four each of classes 1-3, a king (4) and a
        /// hole (5), shuffled; a re-deal keeps the cells and changes the classes.
        /// </summary>
        private void Deal(Room room, int index)
        {
            List<int> classes = new List<int> { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 5 }.OrderBy(c => _random.Next()).ToList();
            List<(int r, int c)> cells = new List<(int, int)>();
            for (int r = 1; r <= 6; r++)
            {
                for (int c = 1; c <= 7; c++)
                {
                    if (room.Own[r, c] == index || !room.Started && room.Own[r, c] == 0 && (index == 1 ? r >= 5 : r <= 2))
                    {
                        cells.Add((r, c));
                    }
                }
            }
            List<object> units = new List<object>();
            for (int i = 0; i < cells.Count; i++)
            {
                (int r, int c) = cells[i];
                room.Own[r, c] = index;
                room.Cls[r, c] = classes[i];
                (int vr, int vc) = Frame(index, r, c);
                units.Add(new Dictionary<string, object> { ["r"] = vr, ["c"] = vc, ["unit"] = classes[i] });
            }
            room.P[index].Conn?.Send(new Dictionary<string, object> { ["plugin"] = "Game", ["method"] = "arrange", ["units"] = units });
        }

        /// <summary>
        /// A move onto an empty cell, or an attack decided by the two classes: scissors (1) beat paper
        /// (3), stone (2) beats scissors, paper beats stone; a hole (5) kills the attacker; taking the
        /// king (4) ends the match; equal classes tie and fight again with chosen weapons.
        /// </summary>
        private void Stroke(Room room, int me, int vr1, int vc1, int vr2, int vc2)
        {
            (int r1, int c1) = Frame(me, vr1, vc1);
            (int r2, int c2) = Frame(me, vr2, vc2);
            int you = 3 - me;
            Player player = room.P[me];
            if (room.Over || !On(r1, c1) || !On(r2, c2) || room.Own[r1, c1] != me || room.Own[r2, c2] == me)
            {
                Console.WriteLine("ignored stroke of " + player.Code + " " + vr1 + "," + vc1 + "->" + vr2 + "," + vc2);
                return;
            }
            (int or1, int oc1) = Frame(you, r1, c1);
            (int or2, int oc2) = Frame(you, r2, c2);
            Dictionary<string, object> position = new Dictionary<string, object> { ["r1"] = or1, ["c1"] = oc1, ["r2"] = or2, ["c2"] = oc2 };
            int a = room.Cls[r1, c1], d = room.Cls[r2, c2];
            room.Turn = you;
            if (room.Own[r2, c2] == 0)
            {
                Move(room, r1, c1, r2, c2);
                Reply(player, "stroke", new Dictionary<string, object>());
                Notify(room, you, Packet(room.P[you], "stroke", ("position", position), ("turn", you)));
                return;
            }
            string mine, yours, mineType, yourType;
            if (a == d)
            {
                (mine, yours, mineType, yourType) = ("tie", "tie", d.ToString(), a.ToString());
                room.Turn = me;
                room.TieAttacker = me;
                (room.TieR1, room.TieC1, room.TieR2, room.TieC2) = (r1, c1, r2, c2);
                room.Tie[1] = room.Tie[2] = 0;
            }
            else if (d == 4)
            {
                (mine, yours, mineType, yourType) = ("finish", "finish", "4", a.ToString());
                Move(room, r1, c1, r2, c2);
                room.Over = true;
            }
            else if (d != 5 && Beats(a, d))
            {
                (mine, yours, mineType, yourType) = ("win", "lose", d.ToString(), a.ToString());
                Move(room, r1, c1, r2, c2);
            }
            else
            {
                (mine, yours, mineType, yourType) = ("lose", "win", d.ToString(), d.ToString());
                room.Own[r1, c1] = room.Cls[r1, c1] = 0;
            }
            Reply(player, "stroke", new Dictionary<string, object> { ["result"] = mine, ["win_type"] = mineType });
            Notify(room, you, Packet(room.P[you], "stroke", ("position", position), ("turn", you), ("result", yours), ("win_type", yourType)));
        }

        /// <summary>
        /// The re-fight of a tie: player 2 hears of player 1's choice and then sends its own; the
        /// winner of the two weapons wins the fight, the unit keeping its class. Player 2 gets the
        /// answer to its choice, player 1 the result with the next turn.
        /// </summary>
        private void TieChoice(Room room, int me, int weapon)
        {
            if (room.TieAttacker == 0)
            {
                return;
            }
            room.Tie[me] = weapon;
            if (room.Tie[3 - me] == 0)
            {
                if (me == 1)
                {
                    Notify(room, 2, Packet(room.P[2], "opponentTie", ("player", 1)));
                }
                return;
            }
            int att = room.TieAttacker, wa = room.Tie[att], wd = room.Tie[3 - att];
            string[] result = new string[3];
            if (wa == wd)
            {
                result[1] = result[2] = "tie";
            }
            else
            {
                int winner = Beats(wa, wd) ? att : 3 - att;
                result[winner] = "win";
                result[3 - winner] = "lose";
                if (winner == att)
                {
                    Move(room, room.TieR1, room.TieC1, room.TieR2, room.TieC2);
                }
                else
                {
                    room.Own[room.TieR1, room.TieC1] = room.Cls[room.TieR1, room.TieC1] = 0;
                }
                room.Turn = 3 - att;
                room.TieAttacker = 0;
            }
            int w1 = room.Tie[1], w2 = room.Tie[2];
            room.Tie[1] = room.Tie[2] = 0;
            Reply(room.P[2], "stroke", new Dictionary<string, object> { ["result"] = result[2], ["win_type"] = w2.ToString() });
            Notify(room, 1, Packet(room.P[1], "stroke", ("result", result[1]), ("win_type", w1.ToString()), ("turn", room.Turn)));
        }

        /// <summary>
        /// Fireball and lightning kill a warrior and show a king or a hole; freeze changes no cell;
        /// teleport moves the caster's unit or swaps it with the unit there. The turn stays.
        /// </summary>
        private void Magic(Room room, int me, JsonElement p)
        {
            string name = Str(p, "name");
            int you = 3 - me;
            (int r1, int c1) = Frame(me, Num(p, "r1"), Num(p, "c1"));
            if (room.Over || !On(r1, c1))
            {
                return;
            }
            int unit = room.Cls[r1, c1];
            (int or1, int oc1) = Frame(you, r1, c1);
            Dictionary<string, object> position = new Dictionary<string, object> { ["name"] = name, ["r1"] = or1, ["c1"] = oc1 };
            if ((name == "fireball" || name == "lightning") && unit >= 1 && unit <= 3)
            {
                room.Own[r1, c1] = room.Cls[r1, c1] = 0;
            }
            if (name == "teleport")
            {
                (int r2, int c2) = Frame(me, Num(p, "r2"), Num(p, "c2"));
                if (!On(r2, c2))
                {
                    return;
                }
                (room.Cls[r1, c1], room.Cls[r2, c2]) = (room.Cls[r2, c2], room.Cls[r1, c1]);
                (room.Own[r1, c1], room.Own[r2, c2]) = (room.Own[r2, c2], room.Own[r1, c1]);
                (int or2, int oc2) = Frame(you, r2, c2);
                // The game adds one to the target of a teleport it is told of as player 2.
                int shift = you == 2 ? 1 : 0;
                position["r2"] = or2 - shift;
                position["c2"] = oc2 - shift;
            }
            Reply(room.P[me], "magic", new Dictionary<string, object> { ["unit"] = unit });
            Notify(room, you, Packet(room.P[you], "magic", ("win_type", "4"), ("position", position), ("turn", me)));
        }

        private void Reconnect(Player player, string idRoom)
        {
            if (!_rooms.TryGetValue(idRoom ?? "", out Room room) || room != player.Room || room.Over)
            {
                return;
            }
            Reply(player, "reconnect", new Dictionary<string, object>());
            Notify(room, 3 - player.Index, Packet(room.P[3 - player.Index], "reconnect"));
        }

        /// <summary>What the opponent did while the player was away, in the player's frame.</summary>
        private void History(Room room, Player player, JsonElement p)
        {
            string asked = Str(p, "id_history");
            int after = string.IsNullOrEmpty(asked) ? room.Fetched[player.Index] : int.Parse(asked);
            List<(int id, int to, Dictionary<string, object> packet)> entries = room.History.Where(h => h.to == player.Index && h.id > after).ToList();
            string last = entries.Count > 0 ? entries[^1].id.ToString() : asked ?? "";
            room.Fetched[player.Index] = Math.Max(room.Fetched[player.Index], entries.Count > 0 ? entries[^1].id : after);
            Reply(player, "history", new Dictionary<string, object> { ["id_history"] = last, ["history"] = entries.Select(h => h.packet).ToList() });
        }

        /// <summary>A closed link in a match: the opponent hears of it, and what it does is kept for the player's return.</summary>
        private void Dropped(Conn conn)
        {
            Player player = conn.Player;
            if (player == null || player.Conn != conn)
            {
                return;
            }
            player.Conn = null;
            Room room = player.Room;
            if (room == null || room.Over)
            {
                return;
            }
            if (room.P[3 - player.Index] == null)
            {
                _rooms.Remove(room.Id);
                room.Over = true;
                return;
            }
            Notify(room, 3 - player.Index, Packet(room.P[3 - player.Index], "disconnected"));
        }

        /// <summary>A notification about the opponent: sent, or kept in the history while the player is away.</summary>
        private void Notify(Room room, int to, Dictionary<string, object> packet)
        {
            Player player = room.P[to];
            if (player.Online)
            {
                player.Conn.Send(packet);
                return;
            }
            if (packet.ContainsKey("position"))
            {
                room.History.Add((++room.LastId, to, packet));
            }
        }

        private static void Reply(Player player, string method, Dictionary<string, object> fields)
        {
            fields["plugin"] = player.Plugin;
            fields["method"] = method;
            fields["status"] = 200;
            player.Conn?.Send(fields);
        }

        private static Dictionary<string, object> Packet(Player to, string method, params (string key, object value)[] fields)
        {
            Dictionary<string, object> packet = new Dictionary<string, object> { ["plugin"] = to.Plugin, ["method"] = method };
            foreach ((string key, object value) in fields)
            {
                packet[key] = value;
            }
            return packet;
        }

        private static void Move(Room room, int r1, int c1, int r2, int c2)
        {
            room.Own[r2, c2] = room.Own[r1, c1];
            room.Cls[r2, c2] = room.Cls[r1, c1];
            room.Own[r1, c1] = room.Cls[r1, c1] = 0;
        }

        private static bool Beats(int a, int d) => a == 2 && d == 1 || a == 1 && d == 3 || a == 3 && d == 2;

        private static bool On(int r, int c) => r >= 1 && r <= 6 && c >= 1 && c <= 7;

        /// <summary>Player 2 sees the board turned round: (r, c) is (7 - r, 8 - c) in player 1's frame, and back.</summary>
        public static (int r, int c) Frame(int index, int r, int c) => index == 2 ? (7 - r, 8 - c) : (r, c);

        private static string Str(JsonElement e, string key)
        {
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(key, out JsonElement v))
            {
                return null;
            }
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
        }

        private static int Num(JsonElement e, string key) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out JsonElement v) ? Num(v) : 0;

        private static int Num(JsonElement v) => (int)Math.Round(v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble());

        // ---------------------------------------------------------------- the invite service

        /// <summary>"register" names the connection after its user; any message with "to" goes to that user.</summary>
        private void HandleInvite(Conn conn, JsonElement message)
        {
            if (Str(message, "type") == "register")
            {
                _registered[Str(message, "id_user") ?? ""] = conn;
                return;
            }
            string to = Str(message, "to");
            if (to != null && _registered.TryGetValue(to, out Conn invitee))
            {
                invitee.Send(JsonSerializer.Deserialize<Dictionary<string, object>>(message.GetRawText()));
            }
        }
    }
}
