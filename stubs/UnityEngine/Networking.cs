// Stand-in for the engine's UnityWebRequest and its handlers: real HTTP through one shared HttpClient; file:// URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Yielded by coroutines, which resume once isDone is true (set from a worker thread).</summary>
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool _isDone;

        public bool isDone
        {
            get { return _isDone; }
            internal set { _isDone = value; }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
    }

    /// <summary>
    /// One HTTP request. SendWebRequest runs it on a worker thread, so the main thread may busy-wait on
    /// isDone. The body goes to the download handler (HTTP error bodies too) before isDone turns true.
    /// A file:// URL answers 200 with the file's bytes as the body; a missing file is a network error.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        private const int ChunkSize = 64 * 1024;

        internal static readonly HttpClient Client = CreateClient();

        private readonly string _url;
        private readonly string _method;
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private Dictionary<string, string> _responseHeaders;
        private long _contentLength = -1;
        private long _received;
        private volatile bool _isDone;

        public UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandlerRaw uploadHandler { get; set; }

        public bool isDone => _isDone;

        /// <summary>True when the request failed below HTTP: refused, unknown host, timeout, cut off.</summary>
        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        /// <summary>The failure's message, "HTTP/1.1 404 Not Found" for HTTP errors, null otherwise.</summary>
        public string error { get; private set; }

        /// <summary>The status of the response, -1 until one arrives.</summary>
        public long responseCode { get; private set; } = -1;

        /// <summary>From 0 to 1 by Content-Length while the body arrives (0 when unknown), 1 once done.</summary>
        public float downloadProgress
        {
            get
            {
                if (_isDone)
                {
                    return 1f;
                }
                long length = Interlocked.Read(ref _contentLength);
                if (length <= 0)
                {
                    return 0f;
                }
                return Math.Min(1f, (float)Interlocked.Read(ref _received) / length);
            }
        }

        /// <summary>Sets (or replaces) a header. Content-Type goes on the body; without a body it is dropped.</summary>
        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(() => RunAsync(operation));
            return operation;
        }

        /// <summary>A response header by name, any case, content headers included; null when absent.</summary>
        public string GetResponseHeader(string name)
        {
            var headers = _responseHeaders;
            if (headers == null)
            {
                return null;
            }
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>The response headers keyed case-insensitively, or null when no response arrived.</summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            var headers = _responseHeaders;
            return headers == null ? null : new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Aborts the request if it is still running.</summary>
        public void Dispose()
        {
            if (!_isDone)
            {
                _abort.Cancel();
            }
        }

        private static HttpClient CreateClient()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.ExpectContinue = false;
            return client;
        }

        private async Task RunAsync(UnityWebRequestAsyncOperation operation)
        {
            var handler = downloadHandler;
            try
            {
                if (_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    using (var body = File.OpenRead(new Uri(_url).LocalPath))
                    {
                        _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        responseCode = 200;
                        Interlocked.Exchange(ref _contentLength, body.Length);
                        await ReceiveAsync(body, handler).ConfigureAwait(false);
                    }
                    return;
                }
                using (var message = CreateMessage())
                using (var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _abort.Token).ConfigureAwait(false))
                {
                    _responseHeaders = CollectHeaders(response);
                    responseCode = (long)response.StatusCode;
                    Interlocked.Exchange(ref _contentLength, response.Content.Headers.ContentLength ?? -1);

                    using (var body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        await ReceiveAsync(body, handler).ConfigureAwait(false);
                    }

                    if (responseCode >= 400)
                    {
                        error = $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = DescribeFailure(e);
                handler?.Abort();
            }
            finally
            {
                _isDone = true;
                operation.isDone = true;
            }
        }

        /// <summary>Passes the body to the handler chunk by chunk: Begin, Receive per chunk, Complete.</summary>
        private async Task ReceiveAsync(Stream body, DownloadHandler handler)
        {
            handler?.Begin();
            var buffer = new byte[ChunkSize];
            int read;
            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, _abort.Token).ConfigureAwait(false)) > 0)
            {
                Interlocked.Add(ref _received, read);
                if (handler != null && !handler.Receive(buffer, read))
                {
                    _abort.Cancel();
                    throw new OperationCanceledException();
                }
            }
            handler?.Complete();
        }

        private HttpRequestMessage CreateMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(_method), _url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
            }
            foreach (var header in _requestHeaders)
            {
                // Content headers (Content-Type) are refused on the request and belong on the body.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private static Dictionary<string, string> CollectHeaders(HttpResponseMessage response)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var all = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
            foreach (var header in all)
            {
                headers[header.Key] = string.Join(", ", header.Value);
            }
            return headers;
        }

        private string DescribeFailure(Exception e)
        {
            if (e is OperationCanceledException)
            {
                return _abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e.Message;
        }
    }

    /// <summary>Receives a response body. The request calls Begin, Receive per chunk, then Complete or Abort.</summary>
    public abstract class DownloadHandler
    {
        public virtual byte[] data => null;

        public string text
        {
            get
            {
                var bytes = data;
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }

        internal virtual void Begin()
        {
        }

        internal virtual bool Receive(byte[] buffer, int length)
        {
            return true;
        }

        // Called once the whole body has arrived, HTTP errors included.
        internal virtual void Complete()
        {
        }

        // Called instead of Complete on a transport failure.
        internal virtual void Abort()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream _body = new MemoryStream();

        public override byte[] data => _body.ToArray();

        internal override bool Receive(byte[] buffer, int length)
        {
            _body.Write(buffer, 0, length);
            return true;
        }
    }

    /// <summary>Streams the body into a file, creating its folder; the file is created when the response arrives.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        /// <summary>Deletes the file this handler wrote when the transfer fails.</summary>
        public bool removeFileOnAbort { get; set; }

        internal override void Begin()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            _file = new FileStream(_path, FileMode.Create, FileAccess.Write);
        }

        internal override bool Receive(byte[] buffer, int length)
        {
            _file.Write(buffer, 0, length);
            return true;
        }

        internal override void Complete()
        {
            _file.Dispose();
            _file = null;
        }

        internal override void Abort()
        {
            if (_file == null)
            {
                return;
            }
            _file.Dispose();
            _file = null;
            if (removeFileOnAbort)
            {
                File.Delete(_path);
            }
        }
    }

    /// <summary>
    /// Base for handlers written by the program: ReceiveData runs once per chunk read (returning false
    /// aborts the request), CompleteContent once after the whole body. A failed transfer gets no
    /// CompleteContent.
    /// </summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        protected DownloadHandlerScript()
        {
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        protected virtual void CompleteContent()
        {
        }

        internal override bool Receive(byte[] buffer, int length)
        {
            return ReceiveData(buffer, length);
        }

        internal override void Complete()
        {
            CompleteContent();
        }
    }

    /// <summary>Keeps the body and decodes it into a Texture2D when texture is first read.</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        private readonly MemoryStream _body = new MemoryStream();
        private Texture2D _texture;

        public DownloadHandlerTexture(bool readable = true)
        {
        }

        public override byte[] data => _body.ToArray();

        /// <summary>The decoded image; a body that is no image leaves a blank 2x2 texture.</summary>
        public Texture2D texture
        {
            get
            {
                if (ReferenceEquals(_texture, null))
                {
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(data);
                }
                return _texture;
            }
        }

        internal override bool Receive(byte[] buffer, int length)
        {
            _body.Write(buffer, 0, length);
            return true;
        }
    }

    public class UploadHandlerRaw
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }

        internal byte[] data { get; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
        }
    }
}
