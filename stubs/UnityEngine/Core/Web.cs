// Stand-in for Unity's WWW and UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient on a worker
// thread; the main thread sees completion through isDone (a coroutine yields the request until then). The setting
// AVATAR_ADDRESS_MAP maps the addresses (Core/AddressMap.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly HttpExchange _exchange;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            _exchange = HttpExchange.Start(postData == null ? "GET" : "POST", url, postData, headers ?? new Dictionary<string, string>(), 0);
        }

        public string url { get; }

        public bool isDone => _exchange.Done;

        public override bool keepWaiting => !isDone;

        public byte[] bytes => isDone ? _exchange.Body ?? new byte[0] : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        // null when the request succeeded; "404 Not Found" and the like for HTTP errors.
        public string error => !isDone ? null : _exchange.Error ?? (_exchange.Status >= 400 ? $"{_exchange.Status} {_exchange.Reason}" : null);

    }

    // One HTTP request run on the thread pool; Done is set last.
    internal sealed class HttpExchange
    {
        private static readonly HttpClient s_client = new HttpClient();
        private static int s_inFlight;

        // Requests still running: while there are any, PlayerLoop gives each frame a little real time.
        internal static int InFlight => System.Threading.Volatile.Read(ref s_inFlight);

        public volatile bool Done;
        public long Status;
        public string Reason;
        public string Error;
        public byte[] Body;

        public static HttpExchange Start(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            HttpExchange exchange = new HttpExchange();
            System.Threading.Interlocked.Increment(ref s_inFlight);
            Task.Run(() => exchange.Run(method, url, body, headers, timeoutSeconds));
            return exchange;
        }

        private async Task Run(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), AddressMap.Mapped(url));
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content ??= new ByteArrayContent(new byte[0]);
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
                if (timeoutSeconds > 0)
                {
                    cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                }
                using HttpResponseMessage response = await s_client.SendAsync(request, cancel.Token);
                Body = await response.Content.ReadAsByteArrayAsync();
                Status = (long)response.StatusCode;
                Reason = response.ReasonPhrase;
            }
            catch (Exception e)
            {
                Error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
            }
            finally
            {
                Done = true;
                System.Threading.Interlocked.Decrement(ref s_inFlight);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal HttpExchange _source;

        public byte[] data => isDone ? _source.Body : null;

        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        public bool isDone => _source != null && _source.Done;

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data => _data;

        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => _data = data;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal override bool IsDoneCore() => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HttpExchange _exchange;
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url) => this.url = url;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; } = kHttpVerbGET;

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// The flag is stored but never passed on to the request, so HttpClient picks the transfer
        /// encoding itself. Unity uses this flag to choose chunked uploads.
        /// </summary>
        public bool chunkedTransfer { get; set; }

        public int timeout { get; set; }

        public bool isDone => _exchange != null && _exchange.Done;

        public string error => !isDone ? null : _exchange.Error ?? (_exchange.Status >= 400 ? $"HTTP/1.1 {_exchange.Status} {_exchange.Reason}" : null);

        public long responseCode => isDone && _exchange.Error == null ? _exchange.Status : 0;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        // As Unity: the string is sent URL-encoded as application/x-www-form-urlencoded.
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? string.Empty))) { contentType = "application/x-www-form-urlencoded" });

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation instead of sending again. Unity throws
            // InvalidOperationException when a request is sent twice.
            if (_operation != null)
            {
                return _operation;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(_headers, StringComparer.OrdinalIgnoreCase);
            if (uploadHandler?.contentType != null && !headers.ContainsKey("Content-Type"))
            {
                headers["Content-Type"] = uploadHandler.contentType;
            }
            _exchange = HttpExchange.Start(method, url, uploadHandler?.data, headers, timeout);
            if (downloadHandler != null)
            {
                downloadHandler._source = _exchange;
            }
            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            return _operation;
        }

        public AsyncOperation Send() => SendWebRequest();

        /// <summary>
        /// This frees nothing and leaves the request usable, while Unity's Dispose releases the
        /// request's native resources.
        /// </summary>
        public void Dispose()
        {
        }

    }
}
