// Stand-in for the game's server: HTTP listener on loopback, request parsing, routing and reply shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldatec;
using FlatBuffers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // One incoming request: service (from the redirected host), path after v0|v1|v2, query, form fields, files and caller.
    public class Req
    {
        public string Verb, Service, Version, Path;
        public bool WantsFB;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public Dictionary<string, List<string>> Fields = new Dictionary<string, List<string>>();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public PlayerRec Caller;
        public byte[] Body;
        public string this[string name] => Args.TryGetValue(name, out var a) ? a : Fields.TryGetValue(name, out var v) && v.Count > 0 ? v[0] : null;
        public List<string> All(string name) => Fields.TryGetValue(name, out var v) ? v : new List<string>();
        public int Int(string name, int dflt = 0) => int.TryParse(this[name], out var i) ? i : dflt;
        public bool Has(string name) => this[name] != null;
    }

    public class Reply
    {
        public int Code = 200; public byte[] Body; public string Type = "application/json";
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        public static Reply Json(object data) => Raw(200, JsonConvert.SerializeObject(new { status = 200, data }, settings));
        public static Reply Ok() => Json(new { });
        // An error in the game's ErrorMap shape: {field: {rule: [message]}}, with the HTTP code mirrored in "status".
        public static Reply Error(int code, string field, string message)
            => Raw(code, JsonConvert.SerializeObject(new { status = code, errors = new Dictionary<string, object> { [field] = new Dictionary<string, string[]> { ["invalid"] = new[] { message } } } }));
        public static Reply Raw(int code, string json) => new Reply { Code = code, Body = Encoding.UTF8.GetBytes(json) };
        public static Reply Bytes(byte[] data, string type = "application/octet-stream") => new Reply { Body = data, Type = type };
    }

    // Builds an HTTPResponse: a list of keyed Model bodies (read by ServerFBHelpers.Get/GetN).
    public class Fb
    {
        public readonly FlatBufferBuilder B = new FlatBufferBuilder(1024);
        readonly List<(string key, Model type, int offset)> bodies = new List<(string, Model, int)>();
        public Fb Add(string key, Model type, int offset) { bodies.Add((key, type, offset)); return this; }
        public Fb Str(string key, string value) => Add(key, Model.String, Daldatec.String.CreateString(B, B.CreateString(value ?? "")).Value);
        public Offset<Daldatec.String> S(string value) => value == null ? default : Daldatec.String.CreateString(B, B.CreateString(value));
        public VectorOffset Strings(IEnumerable<string> items) { var a = items.Select(s => B.CreateString(s ?? "")).ToArray(); B.StartVector(4, a.Length, 4); for (int i = a.Length - 1; i >= 0; i--) B.AddOffset(a[i].Value); return B.EndVector(); }
        public Reply Reply(int code = 200)
        {
            var data = bodies.Select(b => HTTPData.CreateHTTPData(B, b.key == null ? default : B.CreateString(b.key), b.type, b.offset)).ToArray();
            B.Finish(HTTPResponse.CreateHTTPResponse(B, HTTPResponse.CreateBodyVector(B, data)).Value);
            return new Reply { Code = code, Body = B.SizedByteArray(), Type = "application/octet-stream" };
        }
        // An FB error: the status code with a one-string body (ServerRequestFB needs a body to report the code).
        public static Reply Error(int code, string message) => new Fb().Str("error", message).Reply(code);
    }

    public partial class Server
    {
        class Route { public string[] Segs; public bool? Fb; public string Verb; public Func<Req, Reply> Handle; }
        readonly List<Route> routes = new List<Route>();
        HttpListener listener;
        public State State { get; private set; } = new State();
        public string BaseAddress { get; private set; }

        public static Server Current { get; private set; }

        // Starts the HTTP server and the context socket server on free loopback ports and points the game's hosts here.
        public static Server Start()
        {
            Current?.Stop();
            var s = new Server();
            s.Routes();
            s.StartHttp();
            s.StartContext();
            s.PointGameHere();
            return Current = s;
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (Exception) { }
            StopContext();
            if (Current == this) Current = null;
        }

        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }

        void StartHttp()
        {
            for (int attempt = 0; ; attempt++)
            {
                var port = FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try { listener.Start(); BaseAddress = $"http://127.0.0.1:{port}"; break; }
                catch (HttpListenerException) when (attempt < 5) { listener.Close(); }
            }
            var t = new Thread(Loop) { IsBackground = true, Name = "GameServerHttp" };
            t.Start();
        }

        // The settings: *.sandboxgame.example requests go to BaseAddress; the context socket host/port go to this machine
        // over plain TCP (the game's socket uses TLS only towards a certified host, which a loopback stand-in cannot be).
        public void PointGameHere()
        {
            UnityEngine.Networking.UnityWebRequest.HostRedirect = BaseAddress;
            u.Server.socketHost = "127.0.0.1";
            u.Server.contextPort = ContextPort;
            typeof(u.SocketManager).GetField("usingSSL", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.SetValue(null, false);
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                var req = Parse(ctx.Request);
                lock (State) reply = Restricted(req) ?? Dispatch(req);
            }
            catch (Exception e) { reply = Reply.Raw(500, JsonConvert.SerializeObject(new { status = 500, errors = new { server = new { exception = new[] { e.Message } } } })); }
            try
            {
                ctx.Response.StatusCode = reply.Code;
                ctx.Response.ContentType = reply.Type;
                var body = reply.Body ?? Array.Empty<byte>();
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        Req Parse(HttpListenerRequest r)
        {
            var req = new Req { Verb = r.HttpMethod };
            var host = r.Headers["X-Original-Host"] ?? r.Url.Host;
            req.Service = host.Split('.')[0];
            var path = Uri.UnescapeDataString(r.Url.AbsolutePath).Trim('/');
            var m = System.Text.RegularExpressions.Regex.Match(path, "^(v[0-9])/(.*)$");
            if (m.Success) { req.Version = m.Groups[1].Value; path = m.Groups[2].Value; }
            req.Path = path.Trim();
            req.WantsFB = (r.Headers["Accept"] ?? "").Contains("octet-stream");
            var q = r.Url.Query.TrimStart('?');
            AddUrlEncoded(req, q);
            using (var ms = new MemoryStream()) { r.InputStream.CopyTo(ms); req.Body = ms.ToArray(); }
            if (req.Body.Length > 0)
            {
                var head = Encoding.ASCII.GetString(req.Body, 0, Math.Min(req.Body.Length, 200));
                if (head.StartsWith("--") && head.Contains("Content-Disposition")) ParseMultipart(req);
                else AddUrlEncoded(req, Encoding.UTF8.GetString(req.Body));
            }
            var auth = r.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer ")) req.Caller = State.ByToken(auth.Substring(7));
            return req;
        }

        static void AddField(Req req, string k, string v) { if (!req.Fields.TryGetValue(k, out var l)) req.Fields[k] = l = new List<string>(); l.Add(v); }

        static void AddUrlEncoded(Req req, string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            foreach (var pair in s.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                AddField(req, WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1)));
            }
        }

        static void ParseMultipart(Req req)
        {
            var b = req.Body; var latin = Encoding.Latin1.GetString(b);
            var boundary = latin.Substring(0, latin.IndexOf("\r\n"));
            int pos = 0;
            while (true)
            {
                int start = latin.IndexOf(boundary, pos); if (start < 0) break;
                start += boundary.Length;
                if (latin.Substring(start).StartsWith("--")) break;
                int headEnd = latin.IndexOf("\r\n\r\n", start); if (headEnd < 0) break;
                var head = latin.Substring(start, headEnd - start);
                int next = latin.IndexOf("\r\n" + boundary, headEnd + 4); if (next < 0) break;
                var data = new byte[next - headEnd - 4]; Array.Copy(b, headEnd + 4, data, 0, data.Length);
                var name = System.Text.RegularExpressions.Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
                if (head.Contains("filename=")) req.Files[name] = data; else AddField(req, name, Encoding.UTF8.GetString(data));
                pos = next + 2;
            }
        }

        // Routes: "a/{x}/b" patterns; fb = true only for FlatBuffers callers (Accept: octet-stream), false only for JSON ones.
        void On(string pattern, Func<Req, Reply> handle, bool? fb = null, string verb = null)
            => routes.Add(new Route { Segs = pattern.Split('/'), Fb = fb, Verb = verb, Handle = handle });

        Reply Dispatch(Req req)
        {
            var segs = req.Path.Split('/');
            foreach (var r in routes)
            {
                if (r.Segs.Length != segs.Length || (r.Fb.HasValue && r.Fb != req.WantsFB) || (r.Verb != null && r.Verb != req.Verb)) continue;
                var args = new Dictionary<string, string>();
                bool ok = true;
                for (int i = 0; i < segs.Length && ok; i++)
                {
                    if (r.Segs[i].StartsWith("{")) args[r.Segs[i].Trim('{', '}')] = segs[i];
                    else ok = string.Equals(r.Segs[i], segs[i], StringComparison.OrdinalIgnoreCase);
                }
                if (!ok) continue;
                foreach (var a in args) req.Args[a.Key] = a.Value;
                return r.Handle(req);
            }
            return req.WantsFB ? Fb.Error(404, "no endpoint " + req.Path) : Reply.Error(404, "endpoint", "no endpoint " + req.Verb + " " + req.Path);
        }

        // The caller named by {ugid} in the path must be the signed-in player (or an admin).
        PlayerRec Me(Req req)
        {
            if (req.Caller == null) return null;
            if (req.Args.TryGetValue("ugid", out var id) && int.TryParse(id, out var u) && u != req.Caller.Ugid && u != 0 && !req.Caller.IsAdmin) return null;
            return req.Args.TryGetValue("ugid", out id) && int.TryParse(id, out u) && u != 0 ? State.Player(u) ?? req.Caller : req.Caller;
        }

        static Reply Unauthorized(Req req) => req.WantsFB ? Fb.Error(401, "not signed in") : Reply.Error(403, "auth", "not signed in or not this player");

        // Wraps a handler that needs the signed-in player named in the path.
        Func<Req, Reply> Auth(Func<Req, PlayerRec, Reply> h) => req => { var me = Me(req); return me == null ? Unauthorized(req) : h(req, me); };

        // Address of a stored file, as the game will download it (through the redirect).
        public string FileUrl(string name) => $"https://files{u.Server.serverSuffix}.{u.Server.domain}/files/{name}";
    }
}
