// Stand-in for the engine's UnityWebRequest (GET only). Real HTTP goes only to hosts that the
// environment variable STUB_HOST_MAP maps to this machine, e.g.
// "geoip.nekudo.com=http://127.0.0.1:8080;other.host=http://localhost:9000" (the mapped base
// replaces scheme and host, the path is kept). Any other host fails at once as a network error
// without touching the network.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;

        public string url { get; }
        public bool isDone => done;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string target = MapToLocal(url);
            if (target == null)
            {
                isNetworkError = true;
                error = "Cannot resolve destination host";
                done = true;
            }
            else
            {
                // Unlike Unity, which updates a request between frames on the main thread, this
                // continuation runs on a thread-pool thread, so text and the error fields can
                // change at any moment; done is set last, after them.
                client.GetAsync(target, cancel.Token).ContinueWith(async task => {
                    try
                    {
                        var response = task.Result;
                        downloadHandler.text = await response.Content.ReadAsStringAsync();
                        int code = (int)response.StatusCode;
                        if (code >= 400)
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                        }
                    }
                    catch (Exception e)
                    {
                        isNetworkError = true;
                        error = e.GetBaseException().Message;
                    }
                    done = true;
                });
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>The local address for a mapped host, or null.</summary>
        private static string MapToLocal(string address)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
                return null;
            string map = Environment.GetEnvironmentVariable("STUB_HOST_MAP") ?? "";
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return pair[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return null;
        }

        /// <summary>
        /// Only cancels a pending GET, which then ends as a network error with the cancellation
        /// message; Unity's Dispose also releases the request itself.
        /// </summary>
        public void Dispose()
        {
            cancel.Cancel();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
