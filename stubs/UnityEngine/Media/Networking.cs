// Stand-in for UnityEngine.Networking (the Unity engine is not available here): UnityWebRequest
// over System.Net.Http's HttpClient. The body streams into the download handler on a worker
// thread (downloadProgress follows it, from Content-Length); the request finishes (isDone,
// result, the operation's completion) on the main thread, on a frame after the one that sent it.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// This stub has no SetRequestHeader, so this map stays empty and requests go out without
        /// custom headers, while Unity's UnityWebRequest lets callers set request headers.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> m_Headers = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource m_Cancel;
        private UnityWebRequestAsyncOperation m_Operation;
        private long m_Received, m_Expected = -1;
        private bool m_Sent, m_Disposed;

        public UnityWebRequest(string url, string method = kHttpVerbGET)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        /// <summary>Seconds for the whole request; 0 is no limit.</summary>
        public int timeout { get; set; }

        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        /// <summary>0 to 1 while the body arrives (0 while its length is unknown), 1 when done.</summary>
        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                long expected = Interlocked.Read(ref m_Expected);
                return expected > 0 ? Mathf.Clamp01((float)((double)Interlocked.Read(ref m_Received) / expected)) : 0f;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            int frame = Time.frameCount;
            var token = m_Cancel.Token;
            Task.Run(() => RunAsync(token)).ContinueWith(t => PostFinish(frame, t.IsFaulted
                ? (Result.ConnectionError, t.Exception.GetBaseException().Message, responseCode) : t.Result));
            return m_Operation;
        }

        /// <summary>Ends a request in flight: it finishes at once with a connection error.</summary>
        public void Abort()
        {
            if (!m_Sent || isDone) return;
            m_Cancel.Cancel();
            downloadHandler?.Abort();
            Finish((Result.ConnectionError, "Request aborted", responseCode));
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }

        private async Task<(Result, string, long)> RunAsync(CancellationToken token)
        {
            long code = 0;
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    foreach (var h in m_Headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var answer = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        code = (long)answer.StatusCode;
                        responseCode = code;
                        Interlocked.Exchange(ref m_Expected, answer.Content.Headers.ContentLength ?? -1);
                        var handler = downloadHandler;
                        if (!Deliver(() => handler?.Begin(answer.Content.Headers.ContentLength ?? -1), out var failure)) return (Result.DataProcessingError, failure, code);
                        using (var body = await answer.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                        {
                            var buffer = new byte[81920];
                            int n;
                            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                if (!Deliver(() => handler?.Receive(buffer, n), out failure)) return (Result.DataProcessingError, failure, code);
                                Interlocked.Add(ref m_Received, n);
                            }
                        }
                        handler?.End();
                        if (code >= 400) return (Result.ProtocolError, "HTTP/1.1 " + code + " " + answer.ReasonPhrase, code);
                        return (Result.Success, null, code);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                downloadHandler?.End();
                return (Result.ConnectionError, m_Cancel.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted", code);
            }
            catch (HttpRequestException e)
            {
                return (Result.ConnectionError, e.Message, code);
            }
            catch (IOException e)
            {
                downloadHandler?.End();
                return (Result.ConnectionError, e.Message, code);
            }
        }

        /// <summary>Runs a step of the download handler; a file it cannot write is a data processing error.</summary>
        private bool Deliver(Action step, out string failure)
        {
            failure = null;
            try { step(); return true; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                failure = e.Message;
                downloadHandler?.End();
                return false;
            }
        }

        /// <summary>Hands the outcome to the main thread, on a frame after the sending one.</summary>
        private void PostFinish(int sentFrame, (Result, string, long) outcome)
        {
            UnitySynchronizationContext.Instance.Post(_ =>
            {
                if (Time.frameCount == sentFrame) PostFinish(sentFrame, outcome);
                else Finish(outcome);
            }, null);
        }

        private void Finish((Result result, string error, long code) outcome)
        {
            if (isDone) return;
            result = outcome.result;
            error = outcome.error;
            responseCode = outcome.code;
            isDone = true;
            m_Operation.Complete();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public virtual byte[] data => null;
        /// <summary>
        /// This stub always decodes the text as UTF-8, while Unity takes the charset from the
        /// response's Content-Type when it names one.
        /// </summary>
        public virtual string text => data != null ? Encoding.UTF8.GetString(data) : null;

        // Called on the request's worker thread.
        internal virtual void Begin(long contentLength) { }
        internal abstract void Receive(byte[] buffer, int count);
        internal virtual void End() { isDone = true; }
        internal virtual void Abort() { }

        public virtual void Dispose() { }
    }

    /// <summary>Keeps the body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream m_Data = new MemoryStream();
        public override byte[] data { get { lock (m_Data) return m_Data.ToArray(); } }
        internal override void Receive(byte[] buffer, int count) { lock (m_Data) m_Data.Write(buffer, 0, count); }
    }

    /// <summary>Writes the body to a file (its folder is made when missing).</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;
        private readonly bool m_Append;
        private FileStream m_File;
        private bool m_Aborted;

        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; m_Append = append; }

        public bool removeFileOnAbort { get; set; }

        internal override void Begin(long contentLength)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            lock (this)
            {
                if (!m_Aborted) m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            }
        }

        internal override void Receive(byte[] buffer, int count) { lock (this) m_File?.Write(buffer, 0, count); }

        internal override void End()
        {
            Close();
            base.End();
        }

        internal override void Abort()
        {
            lock (this)
            {
                m_Aborted = true;
                Close();
                if (removeFileOnAbort && File.Exists(m_Path)) File.Delete(m_Path);
            }
        }

        public override void Dispose() => Close();

        private void Close()
        {
            lock (this)
            {
                m_File?.Dispose();
                m_File = null;
            }
        }
    }
}
