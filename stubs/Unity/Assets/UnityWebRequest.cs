// Stand-in for Unity: UnityEngine.Networking's UnityWebRequest (GET only) and the asset bundle download,
// handed on to System.Net.Http.HttpClient with a 5 s timeout. The operation is done at the start of
// the first frame after the answer (or the failure) came. A failed connection or a timeout is a
// network error; an HTTP status of 400 or more an HTTP error. A downloaded bundle is the JSON of
// AssetBundle.cs; one fetched with a hash is kept in Caching and later answered from there.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 5 s. Unity's UnityWebRequest applies no timeout
        /// unless its timeout property is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        readonly string url;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public DownloadHandler downloadHandler { get; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call hands back the first operation here. Unity's SendWebRequest throws an
            // InvalidOperationException when the request has already been sent.
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation();
            var bundle = downloadHandler as DownloadHandlerAssetBundle;
            var cached = bundle?.hash != null ? Caching.Find(url, bundle.hash.Value) : null;
            if (cached != null)
            {
                Host.Post(() => Finish(200, null, cached));
                return operation;
            }
            Download().ContinueWith(t => Host.Post(() => Finished(t)), TaskScheduler.Default);
            return operation;
        }

        async Task<(int status, string reason, byte[] data)> Download()
        {
            using (var response = await client.GetAsync(url, cancel.Token).ConfigureAwait(false))
            {
                var data = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                return ((int)response.StatusCode, response.ReasonPhrase, data);
            }
        }

        void Finished(Task<(int status, string reason, byte[] data)> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                Finish(task.Result.status, task.Result.reason, task.Result.data);
                return;
            }
            isNetworkError = true;
            var e = task.Exception?.GetBaseException();
            if (cancel.IsCancellationRequested) error = "Request aborted";
            else if (task.IsCanceled || e is TaskCanceledException || e is TimeoutException) error = "Request timeout";
            else if (e is HttpRequestException) error = "Cannot connect to destination host";
            else error = e?.Message ?? "Unknown Error";
            operation.Complete();
        }

        void Finish(int status, string reason, byte[] data)
        {
            if (status >= 400)
            {
                isHttpError = true;
                error = "HTTP/1.1 " + status + " " + reason;
            }
            downloadHandler.data = data;
            if (!isHttpError && downloadHandler is DownloadHandlerAssetBundle bundle && bundle.hash != null)
            {
                Caching.Store(url, bundle.hash.Value, data);
            }
            operation.Complete();
        }

        internal string Url { get { return url; } }

        internal bool Succeeded { get { return operation != null && operation.isDone && !isNetworkError && !isHttpError; } }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }

    /// <summary>
    /// The body is empty in this stub. Unity's UnityWebRequestAsyncOperation has a webRequest
    /// property that leads back to its request.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal readonly Hash128? hash;
        AssetBundle bundle;

        internal DownloadHandlerAssetBundle(Hash128? hash)
        {
            this.hash = hash;
        }

        /// <summary>The bundle the request downloaded, null if it failed.</summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerAssetBundle;
            if (handler == null || !www.Succeeded || handler.data == null) return null;
            if (handler.bundle == null) handler.bundle = AssetBundle.FromText(www.Url, Encoding.UTF8.GetString(handler.data));
            return handler.bundle;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(null));
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(hash));
        }
    }
}
