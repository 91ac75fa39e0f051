// Stand-in for the Unity engine: UnityWebRequest, WWW and AssetBundle over HTTP. Every request goes
// to the UNITY_WEB_ROOT setting (e.g. http://127.0.0.1:8080), keeping the URL's path and query, so
// the hard-coded domains reach the local stand-in of the game's web service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
        public string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public byte[] data => bytes;
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        volatile bool done;
        public override bool isDone { get => done; internal set => done = value; }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request times out after 30 seconds, whereas Unity's UnityWebRequest has no timeout
        /// until one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string url;
        public string method = "GET";
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>The UNITY_WEB_ROOT setting replaces the scheme and host, keeping path and query.</summary>
        internal static string Route(string url)
        {
            string root = Environment.GetEnvironmentVariable("UNITY_WEB_ROOT");
            if (string.IsNullOrEmpty(root) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            return root.TrimEnd('/') + uri.PathAndQuery;
        }

        public AsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(method), Route(url));
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        if (!string.IsNullOrEmpty(uploadHandler.contentType))
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    var response = await client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.bytes = body;
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.InnerException?.Message ?? e.Message;
                }
                isDone = true;
                op.isDone = true;
            });
            return op;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine
{
    /// <summary>An asset bundle file lists its asset names, one a line; LoadAsset returns the
    /// prefab the start registered under a listed name.</summary>
    public class AssetBundle : Object
    {
        readonly List<string> names;
        internal AssetBundle(string text)
        {
            names = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }
        public string[] GetAllAssetNames() => names.ToArray();
        public bool Contains(string name) => names.Contains(name);
        public Object LoadAsset(string name) => names.Contains(name) ? Engine.Prefab(name) : null;
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest request;
        readonly Networking.UnityWebRequestAsyncOperation operation;
        AssetBundle bundle;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            operation = request.SendWebRequest();
        }

        /// <summary>
        /// The version is ignored and nothing is cached, unlike Unity, so each call downloads
        /// again.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public bool isDone => operation.isDone;
        /// <summary>
        /// Progress stays at 0.5 until the request ends, whereas Unity reports how far the download
        /// has got.
        /// </summary>
        public float progress => operation.isDone ? 1 : 0.5f;
        public string error => operation.isDone ? request.error : null;
        public string text => operation.isDone ? request.downloadHandler.text : "";
        public byte[] bytes => operation.isDone ? request.downloadHandler.data : new byte[0];
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && operation.isDone && request.error == null) bundle = new AssetBundle(request.downloadHandler.text);
                return bundle;
            }
        }
        public override bool keepWaiting => !operation.isDone;
        public void Dispose() { }
    }
}
