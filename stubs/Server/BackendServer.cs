// Stand-in for the QUAVITOR PHP backend's web server: answers the game's *.php endpoints and the prizes'
// pictures (img/*.png) over HTTP on 127.0.0.1 only; the rules and data live in BackendState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace QuavitorServer
{
    public sealed class BackendServer : IDisposable
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };

        readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }
        public BackendState State { get; }

        BackendServer(int port, BackendState state)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            State = state;
            State.BaseUrl = BaseUrl;
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var t = new Thread(Loop);
            t.IsBackground = true;
            t.Start();
        }

        // port 0 = a free port on 127.0.0.1; dataFile null = server-data.json beside this assembly.
        public static BackendServer Start(int port = 0, string dataFile = null)
        {
            if (string.IsNullOrEmpty(dataFile))
            {
                string dir = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
                if (string.IsNullOrEmpty(dir)) dir = AppContext.BaseDirectory;
                dataFile = Path.Combine(dir, "server-data.json");
            }
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new BackendServer(port, BackendState.Load(dataFile));
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; } // stopped
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                if (path.StartsWith("img/", StringComparison.OrdinalIgnoreCase) && path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    Send(ctx, 200, "image/png", Png.Blank);
                    return;
                }

                string endpoint = path.Substring(path.LastIndexOf('/') + 1);
                string auth = ctx.Request.Headers["Authorization"];
                string bearer = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;

                Dictionary<string, object> resp = State.Handle(endpoint, ReadForm(ctx.Request), bearer);
                int status = 200;
                if (resp == null)
                {
                    status = 404;
                    resp = new Dictionary<string, object> { ["ok"] = false, ["msg"] = "Endpoint não encontrado." };
                }
                Send(ctx, status, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(resp, Json));
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // Query string plus the body: application/x-www-form-urlencoded (what a WWWForm sends).
        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            ParseUrlEncoded(req.Url.Query.TrimStart('?'), form);
            if (!req.HasEntityBody) return form;

            string body;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8))
                body = r.ReadToEnd();

            ParseUrlEncoded(body, form);
            return form;
        }

        static void ParseUrlEncoded(string s, Dictionary<string, string> form)
        {
            foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }
    }
}
