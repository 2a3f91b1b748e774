// Stands in for UnityEngine.Networking: UnityWebRequest (Get, Post with a WWWForm), WWWForm (url-encoded),
// DownloadHandler(Texture) and UnityWebRequestTexture. Sends are real HTTP, blocking, through one shared HttpClient;
// SendWebRequest returns an operation that is already finished.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        internal HttpContent ToContent() => new FormUrlEncodedContent(fields);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        internal virtual string Receive(byte[] body) { bytes = body; return null; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override string Receive(byte[] body)
        {
            bytes = body;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(body)) return "Failed to decode the downloaded texture.";
            texture = tex;
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        HttpContent body;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandlerBuffer();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData)
            => new UnityWebRequest(uri, "POST") { body = formData?.ToContent() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Send();
            return new UnityWebRequestAsyncOperation();
        }

        void Send()
        {
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url) { Content = body };
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && body != null)
                        body.Headers.TryAddWithoutValidation(h.Key, h.Value);

                using HttpResponseMessage resp = client.SendAsync(msg, cts.Token).GetAwaiter().GetResult();
                responseCode = (long)resp.StatusCode;
                byte[] bytes = resp.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
                if (responseCode >= 400)
                {
                    downloadHandler?.Receive(bytes);
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
                else
                {
                    string problem = downloadHandler?.Receive(bytes);
                    result = problem == null ? Result.Success : Result.DataProcessingError;
                    error = problem;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Dispose does nothing here, as does DownloadHandler.Dispose. In Unity, Dispose frees the
        /// request's resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
