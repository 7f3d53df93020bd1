// Part of the stand-in of the Unity engine: WWW, a real HTTP GET to the addresses of StandIn.Engine.HostMap only.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        internal static int pending;
        private volatile bool _done;
        private byte[] _bytes;
        private string _error;

        // Starts the request in the background; a coroutine can yield the WWW to wait for it.
        public WWW(string url)
        {
            string mapped = Map(url, out _error);
            if (mapped == null)
            {
                _done = true;
                return;
            }
            System.Threading.Interlocked.Increment(ref pending);
            Task.Run(() => Fetch(mapped));
        }

        public bool isDone
        {
            get { return _done; }
        }

        // Null on success; a message on failure or an HTTP status outside 2xx.
        public string error
        {
            get { return _done ? _error : null; }
        }

        public string text
        {
            get { return _done && _bytes != null ? Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF') : ""; }
        }

        public int bytesDownloaded
        {
            get { return _done && _bytes != null ? _bytes.Length : 0; }
        }

        // A blank texture, whatever was downloaded.
        public Texture2D texture
        {
            get { return new Texture2D(); }
        }

        private async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                _error = "Request timeout";
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            finally
            {
                _done = true;
                System.Threading.Interlocked.Decrement(ref pending);
            }
        }

        // The URL with its scheme, host and port replaced by the host map's address for the host, or null.
        private static string Map(string url, out string error)
        {
            error = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                error = "invalid URL: " + url;
                return null;
            }
            Dictionary<string, string> map = Engine.HostMap;
            if (map == null || !map.TryGetValue(uri.Host, out string address))
            {
                error = "host not mapped: " + uri.Host;
                return null;
            }
            return address.TrimEnd('/') + uri.PathAndQuery;
        }
    }
}
