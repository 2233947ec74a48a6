// Stand-in for UnityEngine.Networking: UnityWebRequest over HttpClient, with raw upload and buffered download handlers.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) => this.data = data; }
    public class DownloadHandler { internal byte[] data = new byte[0]; public string text => Encoding.UTF8.GetString(data); }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// One shared client with a fixed 5-second timeout. UnityWebRequest's own timeout defaults
        /// to none.
        /// </summary>
        static HttpClient http = new() { Timeout = TimeSpan.FromSeconds(5) };
        Dictionary<string, string> h = new();
        public string url, method, error;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public void SetRequestHeader(string name, string value) => h[name] = value;
        public UnityWebRequestAsyncOperation SendWebRequest() => new() { t = Task.Run(Run) };
        async Task Run()
        {
            try
            {
                var m = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) m.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var (k, v) in h)
                    if (k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) m.Content?.Headers.TryAddWithoutValidation(k, v);
                    else m.Headers.TryAddWithoutValidation(k, v);
                var r = await http.SendAsync(m);
                responseCode = (long)r.StatusCode;
                var b = await r.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.data = b;
                if (r.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {r.ReasonPhrase}"; }
            }
            catch (Exception e) { result = Result.ConnectionError; error = e.Message; }
        }
        /// <summary>
        /// Does nothing in this stub, where Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
