using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Sends HTTP requests in the background and reports their end through <see cref="RequestCompleted"/>.
    /// HttpClient takes the proxy from the standard HTTP_PROXY setting.
    /// </summary>
    public class InternetHelper
    {
        #region Fields
        private static readonly HttpClient _client = new HttpClient();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        #endregion

        #region Events
        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
#pragma warning disable CS0067 // callers subscribe; a cancel is reported through RequestCompleted and IsDownloadCanceled
        public event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;
#pragma warning restore CS0067
        #endregion

        public bool IsDownloadCanceled
        {
            get { return _cancellation.IsCancellationRequested; }
        }

        public void CancelDownload()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// Sends a GET request and drops the answer.
        /// </summary>
        public void SendGETRequestAsync(string url, bool inBackground)
        {
            Start(() => SendAsync(new HttpRequestMessage(HttpMethod.Get, url), null), inBackground);
        }

        /// <summary>
        /// Sends a GET request and writes the answer's body into <paramref name="target"/>.
        /// </summary>
        public void SendGETRequestWithResponseAsync(string url, Stream target, bool inBackground)
        {
            Start(() => SendAsync(new HttpRequestMessage(HttpMethod.Get, url), target), inBackground);
        }

        /// <summary>
        /// Posts a form body and keeps the answer.
        /// </summary>
        public void SendPOSTRequestWithResponseAsync(string url, byte[] body, bool inBackground)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            Start(() => SendAsync(request, new MemoryStream()), inBackground);
        }

        private static void Start(System.Func<Task> send, bool inBackground)
        {
            Task task = Task.Run(send);
            if (!inBackground)
                task.Wait();
        }

        private async Task SendAsync(HttpRequestMessage request, Stream target)
        {
            var args = new RequestCompletedEventArgs { Data = target };
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancellation.Token))
                {
                    response.EnsureSuccessStatusCode();
                    if (target != null)
                        await CopyWithProgressAsync(response, target);
                }
                args.Successful = true;
            }
            catch (OperationCanceledException) when (IsDownloadCanceled)
            {
                // a canceled download is not an error: the completion handler looks at IsDownloadCanceled
                args.Successful = true;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            RequestCompleted?.Invoke(this, args);
        }

        private async Task CopyWithProgressAsync(HttpResponseMessage response, Stream target)
        {
            long total = response.Content.Headers.ContentLength ?? 0;
            long done = 0;
            var buffer = new byte[81920];
            using (Stream source = await response.Content.ReadAsStreamAsync(_cancellation.Token))
            {
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, _cancellation.Token)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read, _cancellation.Token);
                    done += read;
                    DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(done, total));
                }
            }
        }
    }

    public class RequestCompletedEventArgs : EventArgs
    {
        /// <summary>The stream the answer was written into (the caller's own stream).</summary>
        public Stream Data { get; set; }
        public Exception Error { get; set; }
        public bool Successful { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long downloadedSize, long totalSize)
        {
            DownloadedSize = downloadedSize;
            TotalSize = totalSize;
        }

        public long DownloadedSize { get; private set; }
        public long TotalSize { get; private set; }
    }

    public class DownloadCanceledEventArgs : EventArgs
    {
    }
}
