// Stand-in of the maker's cloud REST service (a game's server): an HTTP server on 127.0.0.1 that keeps
// app sessions, users with their products, profiles, friends and devices, and computes every answer
// from the GET requests that the game's Norveren.Cloud classes send. Stock lists, app keys, watched
// statistics and dictionaries are seeded from cloud.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace CloudServer
{
    public class Cloud
    {
        /// <summary>The hosts the game calls by fixed name: the service, the cloud, its sandbox and the internet probe.</summary>
        public static readonly string[] Hosts = { "api.service.example", "api.cloud.example", "api.cloud.sandbox.example", "www.google.com" };

        public Action<string> Log = line => { };

        private readonly object _lock = new object();
        private readonly JsonObject _seed;
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly List<Account> _accounts = new List<Account>();
        private int _productIds;
        private HttpListener _listener;

        public string Address { get; private set; }

        public Cloud(string seedPath = null)
        {
            _seed = JsonNode.Parse(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "cloud.json"))).AsObject();
        }

        /// <summary>Listens on 127.0.0.1:PORT (a free port for 0) and returns the address.</summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Address = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            new Thread(_Serve) { IsBackground = true }.Start();
            return Address;
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>GAME_HOST_MAP's value pointing every fixed host at this server.</summary>
        public string HostMap()
        {
            return string.Join(";", Hosts.Select(host => host + "=" + Address));
        }

        /// <summary>Forgets every app session, as a restart does: the next request gets a 401.</summary>
        public void ExpireSessions()
        {
            lock (_lock)
            {
                _sessions.Clear();
            }
        }

        /// <summary>Creates an account with these stored products; returns its id.</summary>
        public string AddUser(string code, string network, params (string obj, long count)[] products)
        {
            lock (_lock)
            {
                Account account = _NewAccount(code, code, network);
                foreach ((string obj, long count) in products)
                {
                    _Product(account, obj).Count = count;
                }
                return account.Id;
            }
        }

        /// <summary>
        /// The game server's look-up of a player by social code (the maker's servers share the users,
        /// at /server/user/CODE/): the id and profile name of the latest account with that code, or
        /// the code and "" when there is none.
        /// </summary>
        public (string id, string name) FindUser(string code)
        {
            lock (_lock)
            {
                Account account = _accounts.LastOrDefault(a => a.Code == code);
                return account == null ? (code, "") : (account.Id, account.Profile.GetValueOrDefault("name") ?? "");
            }
        }

        /// <summary>The stored count of a user's product, or null when it has none.</summary>
        public long? Count(string userId, string obj)
        {
            lock (_lock)
            {
                Product product = _accounts.FirstOrDefault(a => a.Id == userId)?.Products.FirstOrDefault(p => p.Obj == obj);
                return product?.Count;
            }
        }

        private void _Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = _listener.GetContext();
                    string body = Answer(context.Request.RawUrl);
                    Log("GET " + context.Request.RawUrl + " -> " + (body.Length > 300 ? body.Substring(0, 300) + "..." : body));
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = body.StartsWith("{") ? "application/json" : "text/html";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    if (!_listener.IsListening)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>The body answering a request path with its query. Errors come with HTTP 200 as {"error":{"code","message"}}.</summary>
        public string Answer(string rawUrl)
        {
            lock (_lock)
            {
                Request request = new Request(rawUrl);
                if (request.Path.Length == 0)
                {
                    return "<html><head><title>Cloud stand-in</title></head><body>The internet is here: this is the cloud stand-in.</body></html>";
                }
                try
                {
                    return _Route(request).ToJsonString();
                }
                catch (Failure failure)
                {
                    return new JsonObject { ["error"] = new JsonObject { ["code"] = failure.Code, ["message"] = failure.Message } }.ToJsonString();
                }
            }
        }

        private JsonObject _Route(Request r)
        {
            string[] p = r.Path;
            if (p is ["auth"])
            {
                return _Auth(r);
            }
            if (p is ["server", "user", string code])
            {
                (string id, string name) = FindUser(code);
                return new JsonObject { ["id"] = id, ["name"] = name };
            }
            _CheckSession(r, p is ["user", _, "storage", "bulk", _] ? "values" : p is ["user", _, "friends", "bulk", "add"] ? "friendsIDs" : null);
            switch (p)
            {
                case ["user", "login"]: return _LogIn(r);
                case ["user", "signup"]: return _SignUp(r);
                case ["user", "statistics", "objects"]: return new JsonObject { ["items"] = new JsonArray(_seed["statistics"].AsArray().Select(o => (JsonNode)new JsonObject { ["object"] = o.ToString() }).ToArray()) };
                case ["users", "search"]: return _Search(r);
                case ["dictionary", string name, "values"]: return new JsonObject { ["values"] = _Seeded("dictionaries", name) };
                case ["stock", string type, "list"]: return new JsonObject { ["items"] = _Seeded("stock", type) };
                case ["stock", string id, "purchase"]: return _Purchase(r, id);
                case ["user", string id, .. string[] rest]: return _UserRoute(r, id, string.Join("/", rest));
            }
            throw new Failure("404", "No such method");
        }

        private JsonObject _UserRoute(Request r, string id, string action)
        {
            Account user = _Account(id);
            if (action == "profile/get")
            {
                _Token(r);
                return new JsonObject { ["profile"] = _Profile(user) };
            }
            if (user.Token != r.Get("token"))
            {
                throw new Failure("403", "Wrong token");
            }
            switch (action)
            {
                case "storage": return _Items(user, user.Products);
                case "storage/get":
                    Product found = user.Products.FirstOrDefault(p => p.Obj == r.Str("object"));
                    if (found == null)
                    {
                        throw new Failure("404", "No such product");
                    }
                    return new JsonObject { ["item"] = found.Json(user) };
                case "storage/add":
                case "storage/update":
                    Product one = _Product(user, r.Str("object"));
                    one.Count = (action == "storage/add" ? one.Count : 0) + r.Long("count");
                    return new JsonObject { ["item"] = one.Json(user) };
                case "storage/bulk/add":
                case "storage/bulk/update":
                    List<Product> touched = new List<Product>();
                    foreach (KeyValuePair<string, object> value in r.Map("values"))
                    {
                        Product product = _Product(user, value.Key);
                        product.Count = (action == "storage/bulk/add" ? product.Count : 0) + Request.Number(value.Value);
                        touched.Add(product);
                    }
                    return _Items(user, touched);
                case "profile":
                    foreach (KeyValuePair<string, object> value in r.Map("values"))
                    {
                        user.Profile[value.Key] = value.Value as string;
                    }
                    return new JsonObject { ["profile"] = _Profile(user) };
                case "friends":
                    return new JsonObject { ["friends"] = new JsonArray(user.Friends.Select(f => (JsonNode)_FriendInfo(_Account(f))).ToArray()) };
                case "friends/add":
                case "friends/bulk/add":
                    foreach (string friend in r.Values(action == "friends/add" ? "id_friend" : "friendsIDs"))
                    {
                        if (friend != user.Id && !user.Friends.Contains(friend) && _accounts.Any(a => a.Id == friend))
                        {
                            user.Friends.Add(friend);
                        }
                    }
                    return new JsonObject { ["friends"] = new JsonArray(user.Friends.Select(f => (JsonNode)f).ToArray()) };
                case "friends/remove":
                    user.Friends.Remove(r.Str("id_friend"));
                    return new JsonObject { ["status"] = true };
                case "statistics/friends":
                    JsonArray items = new JsonArray();
                    foreach (Account friend in user.Friends.Select(_Account))
                    {
                        foreach (Product product in friend.Products.Where(p => _seed["statistics"].AsArray().Any(o => o.ToString() == p.Obj)))
                        {
                            items.Add(new JsonObject { ["id_friend"] = friend.Id, ["object"] = product.Obj, ["value"] = product.Count });
                        }
                    }
                    return new JsonObject { ["items"] = items };
                case "device/register":
                    if (!user.Devices.Contains(r.Str("id")))
                    {
                        user.Devices.Add(r.Str("id"));
                    }
                    return new JsonObject { ["item"] = new JsonObject { ["id"] = r.Str("id"), ["id_user"] = user.Id, ["platform"] = r.Str("platform") } };
                case "device/unregister":
                    return new JsonObject { ["status"] = user.Devices.Remove(r.Str("id")) };
                case "push/add":
                    _Account(r.Str("recipient"));
                    return new JsonObject { ["status"] = true };
            }
            throw new Failure("404", "No such method");
        }

        private JsonObject _Auth(Request r)
        {
            string id = r.Str("id");
            JsonNode secret = _seed["apps"][id];
            if (secret == null || r.Str("key") != Md5(id + "_" + secret))
            {
                throw new Failure("401", "Unknown application");
            }
            string sid = Guid.NewGuid().ToString("N");
            _sessions[sid] = id;
            return new JsonObject { ["sid"] = sid };
        }

        /// <summary>
        /// Every request but /auth/ carries sid and sig = md5(appId + key=value of each top-level
        /// parameter in query order + appSecret). A plain value is unescaped; a nested map or list
        /// is its own query without the parameter's name (a list also without brackets). An empty
        /// map or list, left out of the query, is signed as "name=" (EMPTYKEY).
        /// </summary>
        private void _CheckSession(Request r, string emptyKey)
        {
            string sid = r.Get("sid");
            if (sid == null || !_sessions.TryGetValue(sid, out string appId))
            {
                throw new Failure("401", "Session expired");
            }
            List<(string top, string text)> signed = new List<(string, string)>();
            foreach (IGrouping<string, (string key, string value)> group in r.Pairs.GroupBy(pair => Request.Top(pair.key)))
            {
                if (group.Key == "sig" || group.Key == "sid")
                {
                    continue;
                }
                if (group.First().key == group.Key)
                {
                    signed.Add((group.Key, Uri.UnescapeDataString(group.First().value)));
                    continue;
                }
                string data = string.Join("&", group.Select(pair => Request.StripFirst(pair.key.Substring(group.Key.Length)) + "=" + pair.value));
                bool list = group.Select(pair => Request.Segments(pair.key)[1]).Distinct().Select((sub, i) => sub == i.ToString()).All(b => b);
                signed.Add((group.Key, list ? data.Replace("%5B", "").Replace("%5D", "") : data));
            }
            if (emptyKey != null && !signed.Any(s => s.top == emptyKey))
            {
                int at = signed.TakeWhile(s => string.CompareOrdinal(s.top, emptyKey) < 0).Count();
                signed.Insert(at, (emptyKey, ""));
            }
            string text = appId + string.Concat(signed.Select(s => s.top + "=" + s.text)) + _seed["apps"][appId];
            if (r.Get("sig") != Md5(text))
            {
                throw new Failure("403", "Wrong signature");
            }
        }

        private JsonObject _LogIn(Request r)
        {
            Account account = _accounts.FirstOrDefault(a => a.Code == r.Str("code") && a.Network == r.Str("id_network"));
            if (account == null)
            {
                throw new Failure("404", "No such user");
            }
            if (account.Password != r.Str("password"))
            {
                throw new Failure("402", "Wrong password");
            }
            account.Token = Guid.NewGuid().ToString("N");
            return new JsonObject { ["user"] = new JsonObject { ["id"] = account.Id, ["token"] = account.Token } };
        }

        private JsonObject _SignUp(Request r)
        {
            if (_accounts.Any(a => a.Code == r.Str("code") && a.Network == r.Str("id_network")))
            {
                throw new Failure("420", "The code is taken in this network");
            }
            Account account = _NewAccount(r.Str("code"), r.Str("password"), r.Str("id_network"));
            return new JsonObject { ["user"] = new JsonObject { ["id"] = account.Id, ["token"] = account.Token } };
        }

        private JsonObject _Search(Request r)
        {
            Dictionary<string, object> fields = r.Map("fields");
            string network = fields.TryGetValue("id_network", out object n) ? n as string : null;
            List<string> codes = fields.TryGetValue("code&IN", out object c) && c is Dictionary<string, object> list ? list.Values.Cast<string>().ToList() : null;
            IEnumerable<Account> found = _accounts.Where(a => (network == null || a.Network == network) && (codes == null || codes.Contains(a.Code)));
            return new JsonObject { ["users"] = new JsonArray(found.Select(a => (JsonNode)new JsonObject { ["id"] = a.Id, ["code"] = a.Code, ["id_network"] = a.Network }).ToArray()) };
        }

        /// <summary>
        /// Buys a stock item with the user's stored products: every "need" count must be stored,
        /// then "withdraw" is taken and "reward" added. Real-money items (category paid_content)
        /// are sold only by the market. A refusal keeps "status" (false), which the client reads.
        /// </summary>
        private JsonObject _Purchase(Request r, string id)
        {
            JsonObject item = _seed["stock"].AsObject().SelectMany(list => list.Value.AsArray()).Select(i => i.AsObject()).FirstOrDefault(i => i["id"].ToString() == id);
            if (item == null)
            {
                throw new Failure("404", "No such product");
            }
            Account user = _Account(r.Str("id_user"));
            if (user.Token != r.Get("token"))
            {
                throw new Failure("403", "Wrong token");
            }
            string refusal = item["category"].ToString() == "paid_content" ? "Sold for real money only"
                : item["need"].AsObject().Any(need => (user.Products.FirstOrDefault(p => p.Obj == need.Key)?.Count ?? 0) < need.Value.GetValue<decimal>()) ? "Not enough products" : null;
            if (refusal != null)
            {
                return new JsonObject { ["status"] = false, ["reward"] = new JsonObject(), ["error"] = new JsonObject { ["code"] = "403", ["message"] = refusal } };
            }
            foreach (KeyValuePair<string, JsonNode> withdraw in item["withdraw"].AsObject())
            {
                _Product(user, withdraw.Key).Count -= (long)withdraw.Value.GetValue<decimal>();
            }
            foreach (KeyValuePair<string, JsonNode> reward in item["reward"].AsObject())
            {
                _Product(user, reward.Key).Count += (long)reward.Value.GetValue<decimal>();
            }
            return new JsonObject { ["status"] = true, ["reward"] = item["reward"].DeepClone() };
        }

        private JsonNode _Seeded(string section, string name)
        {
            JsonNode node = _seed[section][name];
            if (node == null)
            {
                throw new Failure("404", "No such " + section + " list");
            }
            return node.DeepClone();
        }

        private Account _NewAccount(string code, string password, string network)
        {
            Account account = new Account { Id = (_accounts.Count + 1).ToString(), Code = code, Password = password, Network = network, Token = Guid.NewGuid().ToString("N") };
            _accounts.Add(account);
            return account;
        }

        private Account _Account(string id)
        {
            return _accounts.FirstOrDefault(a => a.Id == id) ?? throw new Failure("404", "No such user");
        }

        private void _Token(Request r)
        {
            if (!_accounts.Any(a => a.Token == r.Get("token")))
            {
                throw new Failure("403", "Wrong token");
            }
        }

        /// <summary>The user's product OBJ; a missing one is stored with 0.</summary>
        private Product _Product(Account user, string obj)
        {
            Product product = user.Products.FirstOrDefault(p => p.Obj == obj);
            if (product == null)
            {
                product = new Product { Id = (++_productIds).ToString(), Obj = obj };
                user.Products.Add(product);
            }
            return product;
        }

        private static JsonObject _Items(Account owner, List<Product> products)
        {
            return new JsonObject { ["items"] = new JsonArray(products.Select(p => (JsonNode)p.Json(owner)).ToArray()) };
        }

        private static JsonObject _Profile(Account user)
        {
            JsonObject profile = new JsonObject { ["id"] = user.Id };
            foreach (string field in new[] { "first_name", "last_name", "name", "avatar", "avatar_hash", "code" })
            {
                user.Profile.TryGetValue(field, out string value);
                profile[field] = value ?? (field.Contains("avatar") ? null : "");
            }
            return profile;
        }

        private static JsonObject _FriendInfo(Account friend)
        {
            JsonObject profile = _Profile(friend);
            return new JsonObject
            {
                ["id_friend"] = friend.Id, ["id_friend_code"] = friend.Code, ["name"] = profile["name"].DeepClone(), ["first_name"] = profile["first_name"].DeepClone(),
                ["last_name"] = profile["last_name"].DeepClone(), ["avatar"] = profile["avatar"]?.DeepClone(), ["avatar_hash"] = profile["avatar_hash"]?.DeepClone()
            };
        }

        public static string Md5(string text)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private class Account
        {
            public string Id, Code, Password, Network, Token;
            public readonly List<Product> Products = new List<Product>();
            public readonly Dictionary<string, string> Profile = new Dictionary<string, string>();
            public readonly List<string> Friends = new List<string>();
            public readonly List<string> Devices = new List<string>();
        }

        private class Product
        {
            public string Id, Obj;
            public long Count;

            public JsonObject Json(Account owner)
            {
                return new JsonObject { ["id"] = Id, ["id_user"] = owner.Id, ["object"] = Obj, ["count"] = Count };
            }
        }

        private class Failure : Exception
        {
            public readonly string Code;

            public Failure(string code, string message) : base(message)
            {
                Code = code;
            }
        }

        /// <summary>
        /// A request's path segments and its query as sent: PHP-style nested keys (a%5Bk%5D=v,
        /// a%5B0%5D=v) become nested maps in Params, and Pairs keeps the raw pairs in order.
        /// </summary>
        private class Request
        {
            public readonly string[] Path;
            public readonly List<(string key, string value)> Pairs = new List<(string, string)>();
            public readonly Dictionary<string, object> Params = new Dictionary<string, object>();

            public Request(string rawUrl)
            {
                string[] parts = rawUrl.Split('?', 2);
                Path = parts[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                foreach (string pair in (parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=', 2);
                    Pairs.Add((kv[0], kv.Length > 1 ? kv[1] : ""));
                    string[] keys = Segments(kv[0]).Select(Uri.UnescapeDataString).ToArray();
                    Dictionary<string, object> map = Params;
                    for (int i = 0; i < keys.Length - 1; i++)
                    {
                        if (!(map.TryGetValue(keys[i], out object inner) && inner is Dictionary<string, object>))
                        {
                            map[keys[i]] = inner = new Dictionary<string, object>();
                        }
                        map = (Dictionary<string, object>)inner;
                    }
                    map[keys[keys.Length - 1]] = Uri.UnescapeDataString(kv.Length > 1 ? kv[1] : "");
                }
            }

            /// <summary>"a%5Bk%5D%5B0%5D" gives a, k, 0 (still escaped).</summary>
            public static string[] Segments(string rawKey)
            {
                return rawKey.Replace("%5D", "").Replace("%5d", "").Split(new[] { "%5B", "%5b" }, StringSplitOptions.None);
            }

            public static string Top(string rawKey)
            {
                return Segments(rawKey)[0];
            }

            /// <summary>"%5Bk%5D%5Bj%5D" gives "k%5Bj%5D".</summary>
            public static string StripFirst(string rest)
            {
                int close = rest.IndexOf("%5D", StringComparison.OrdinalIgnoreCase);
                return rest.Substring(3, close - 3) + rest.Substring(close + 3);
            }

            public string Get(string key)
            {
                return Params.TryGetValue(key, out object value) ? value as string : null;
            }

            public string Str(string key)
            {
                return Get(key) ?? throw new Failure("419", "Required field: " + key);
            }

            public long Long(string key)
            {
                return Number(Str(key));
            }

            public static long Number(object value)
            {
                if (!decimal.TryParse(value as string, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal number))
                {
                    throw new Failure("420", "Not a number: " + value);
                }
                return (long)number;
            }

            public Dictionary<string, object> Map(string key)
            {
                return Params.TryGetValue(key, out object value) && value is Dictionary<string, object> map ? map : new Dictionary<string, object>();
            }

            /// <summary>A plain value or the values of a list.</summary>
            public IEnumerable<string> Values(string key)
            {
                return Get(key) != null ? new[] { Get(key) } : Map(key).Values.Cast<string>();
            }
        }
    }
}
