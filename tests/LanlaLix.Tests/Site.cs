/*
 * Serves test files from an HttpListener on a background loop. The constructor starts the loop and
 * Dispose stops it, since closing the listener makes the pending wait throw. Each request is
 * recorded, then answered with the registered type and body for its exact path or with a 404, and
 * then closed. When Cookie is set, it is sent on every response, 404s included.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LanlaLix.Tests
{
    /// <summary>The web site at the bundle's configured address (http://localhost:8080/), serving
    /// the files a test gives it and recording what was asked.</summary>
    public sealed class Site : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keys are absolute paths without the query, as Serve matches them; With adds entries and
        /// returns the site, so calls chain.
        /// </summary>
        public readonly Dictionary<string, (string Type, byte[] Body)> Files = new Dictionary<string, (string, byte[])>();
        public readonly List<string> Asked = new List<string>();
        /// <summary>
        /// When not null, every response sets this cookie with Path=/.
        /// </summary>
        public string Cookie;

        public Site()
        {
            _listener.Prefixes.Add("http://localhost:8080/");
            _listener.Start();
            Task.Run(Serve);
        }

        public Site With(string path, string type, string body) => With(path, type, Encoding.UTF8.GetBytes(body));

        public Site With(string path, string type, byte[] body)
        {
            Files[path] = (type, body);
            return this;
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes this wait throw, which ends the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // AbsolutePath drops the query, so a request with ?target=self still finds
                // /news.html.
                var path = context.Request.Url.AbsolutePath;
                // Asked is filled on the listener's thread while a test may read it, hence the
                // lock.
                lock (Asked) Asked.Add(path);
                if (Cookie != null) context.Response.AddHeader("Set-Cookie", Cookie + "; Path=/");
                if (Files.TryGetValue(path, out var file))
                {
                    context.Response.ContentType = file.Type;
                    context.Response.OutputStream.Write(file.Body, 0, file.Body.Length);
                }
                else context.Response.StatusCode = 404;
                // Close sends the response and ends the request for the device.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
