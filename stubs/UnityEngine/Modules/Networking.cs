// Stand-in for the Unity engine: UnityWebRequest, WWW and WWWForm doing real HTTP (and file://) on a worker task, finishing on the main thread between frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Check(byte[] data) => ValidateCertificate(data);
        public void Dispose() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 here, even before the request is sent; Unity reports the share of the body
        /// uploaded so far.
        /// </summary>
        public float progress => 1f;
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public bool isDone { get; internal set; }
        public byte[] data => bytes;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        public string error { get; internal set; }
        internal virtual void Received(byte[] body, UnityWebRequest request) { bytes = body; }
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool readable;
        Texture2D tex;
        public DownloadHandlerTexture() : this(true) { }
        /// <summary>
        /// The readable flag is stored but never applied, so the texture always stays readable; in
        /// Unity false gives a texture whose pixels cannot be read from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        public Texture2D texture { get { if (tex == null && bytes != null) { tex = new Texture2D(2, 2); if (!tex.LoadImage(bytes)) tex = null; } return tex; } }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle bundle;
        internal readonly string url; internal readonly Hash128 hash;
        /// <summary>
        /// Both constructors ignore crc in this stub; in Unity a nonzero crc is checked against the
        /// downloaded bundle and a mismatch fails the load.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { this.url = url; }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { this.url = url; this.hash = hash; }
        internal override void Received(byte[] body, UnityWebRequest request) { bytes = body; if (hash.isValid && request.responseCode == 200) Caching.Mark(Caching.Name(url), hash, body); }
        public AssetBundle assetBundle => bundle ??= bytes == null ? null : AssetBundle.LoadFromMemory(bytes);
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        // Where the game's hosts (*.sandboxgame.example) are sent: env SANDBOX_SERVER, else this machine's loopback.
        // The original host goes along in the X-Original-Host header; https becomes http.
        public static string HostRedirect { get; set; } = Environment.GetEnvironmentVariable("SANDBOX_SERVER") ?? "http://127.0.0.1:8080";
        public const string RedirectedDomain = "sandboxgame.example";

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> running = new List<UnityWebRequest>();
        static UnityWebRequest() { EngineHost.EarlyUpdate += Pump; }

        readonly Dictionary<string, string> reqHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> respHeaders;
        UnityWebRequestAsyncOperation op;
        Task<(long code, byte[] body, Dictionary<string, string> headers, string error, Result result)> task;
        CancellationTokenSource cts;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri?.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public ulong downloadedBytes { get; private set; }

        public void SetRequestHeader(string name, string value) => reqHeaders[name] = value;
        public string GetRequestHeader(string name) => reqHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => respHeaders != null && respHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => respHeaders == null ? null : new Dictionary<string, string>(respHeaders);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            string u = url, m = method ?? "GET"; var body = uploadHandler?.data; var ctype = uploadHandler?.contentType;
            var headers = new Dictionary<string, string>(reqHeaders); var cert = certificateHandler; var token = cts.Token;
            // A bundle version already in the cache is served from it without a request (response code 0).
            if (downloadHandler is DownloadHandlerAssetBundle ab && ab.hash.isValid && Caching.TryGet(Caching.Name(ab.url), ab.hash, out var cached))
                task = Task.FromResult((0L, cached, new Dictionary<string, string>(), (string)null, Result.Success));
            else task = Task.Run(() => Run(u, m, body, ctype, headers, cert, token));
            lock (running) running.Add(this);
            return op;
        }
        /// <summary>
        /// The cancellation is caught like a timeout, so an aborted request ends with the error
        /// "Request timeout" here, where Unity reports "Request aborted".
        /// </summary>
        public void Abort() { cts?.Cancel(); }

        // Finishes requests whose work is done; runs on the main thread at the start of each frame.
        internal static void Pump()
        {
            UnityWebRequest[] list; lock (running) list = running.ToArray();
            foreach (var r in list) if (r.task.IsCompleted) { lock (running) running.Remove(r); r.Finish(); }
        }
        void Finish()
        {
            var (code, body, headers, err, res) = task.Result;
            responseCode = code; respHeaders = headers; error = err; result = res;
            downloadedBytes = (ulong)(body?.Length ?? 0);
            if (downloadHandler != null) { downloadHandler.Received(body, this); downloadHandler.isDone = true; }
            isDone = true;
            op.Finish();
        }

        internal static string Redirect(string url, out string originalHost)
        {
            originalHost = null;
            if (string.IsNullOrEmpty(HostRedirect) || !Uri.TryCreate(url, UriKind.Absolute, out var u)) return url;
            if (!(u.Host == RedirectedDomain || u.Host.EndsWith("." + RedirectedDomain, StringComparison.OrdinalIgnoreCase))) return url;
            originalHost = u.Host;
            return HostRedirect.TrimEnd('/') + u.PathAndQuery;
        }

        static async Task<(long, byte[], Dictionary<string, string>, string, Result)> Run(string url, string method, byte[] body, string ctype, Dictionary<string, string> headers, CertificateHandler cert, CancellationToken token)
        {
            var empty = new Dictionary<string, string>();
            try
            {
                if (url != null && (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(url)))
                {
                    var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
                    if (!File.Exists(path)) return (0, null, empty, "Cannot connect to destination host", Result.ConnectionError);
                    return (200, await File.ReadAllBytesAsync(path, token), empty, null, Result.Success);
                }
                var target = Redirect(url, out var origHost);
                var msg = new HttpRequestMessage(new HttpMethod(method), target);
                if (origHost != null) msg.Headers.TryAddWithoutValidation("X-Original-Host", origHost);
                if (body != null || method == "POST" || method == "PUT")
                {
                    msg.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                    if (ctype != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ctype);
                }
                foreach (var h in headers)
                {
                    if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { if (msg.Content != null) { msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); } }
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                HttpClient c = client;
                if (cert != null && origHost == null)
                    c = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, x, ch, e) => x != null && cert.Check(x.GetRawCertData()) });
                using var resp = await c.SendAsync(msg, token);
                var data = await resp.Content.ReadAsByteArrayAsync(token);
                var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) rh[h.Key] = string.Join(", ", h.Value);
                int code = (int)resp.StatusCode;
                return code >= 400
                    ? (code, data, rh, $"HTTP/1.1 {code} {resp.ReasonPhrase}", Result.ProtocolError)
                    : (code, data, rh, null, Result.Success);
            }
            catch (OperationCanceledException) { return (0, null, empty, "Request timeout", Result.ConnectionError); }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is InvalidOperationException)
            { return (0, null, empty, "Cannot connect to destination host", Result.ConnectionError); }
        }

        public void Dispose()
        {
            downloadHandler?.Dispose(); uploadHandler?.Dispose();
            cts?.Dispose(); cts = null;
        }

        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Post(string uri, string postData) => PostBody(uri, Encoding.UTF8.GetBytes(EscapeURL(postData) ?? ""), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, WWWForm formData) => PostBody(uri, formData?.data, formData?.headers["Content-Type"]);
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm(); foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
        static UnityWebRequest PostBody(string uri, byte[] data, string type)
            => new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), data == null || data.Length == 0 ? null : new UploadHandlerRaw(data) { contentType = type });
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable = false) => GetTexture(uri.ToString(), nonReadable);
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, hash, crc), null);
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        bool binary;
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, string value, Encoding e) => fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binary = true;
            fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        { ["Content-Type"] = binary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" };
        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (!binary)
                {
                    W(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)))));
                    return ms.ToArray();
                }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    W(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length); W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    // The old WWW interface on top of UnityWebRequest.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest req;
        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            req = new UnityWebRequest(url, postData != null ? "POST" : "GET", new DownloadHandlerBuffer(), postData != null ? new UploadHandlerRaw(postData) : null);
            if (postData != null) req.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            if (headers != null) foreach (var h in headers) req.SetRequestHeader(h.Key, h.Value);
            req.SendWebRequest();
        }
        public override bool keepWaiting => !req.isDone;
        public bool isDone => req.isDone;
        /// <summary>
        /// Only 0 or 1 here; Unity also reports the progress of a download while it runs.
        /// </summary>
        public float progress => req.isDone ? 1f : 0f;
        public string url => req.url;
        public string error => !req.isDone ? null : req.result == UnityWebRequest.Result.ProtocolError ? $"{req.responseCode} {(HttpStatusCode)req.responseCode}" : req.error;
        public byte[] bytes => req.isDone ? req.downloadHandler.data ?? Array.Empty<byte>() : Array.Empty<byte>();
        public string text => req.isDone ? req.downloadHandler.text ?? "" : "";
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public long responseCode => req.responseCode;
        public void Dispose() => req.Dispose();
        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);
        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);
    }
}
