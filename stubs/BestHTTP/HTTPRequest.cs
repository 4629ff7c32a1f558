// Stands in for Best HTTP's HTTPRequest (Best.HTTP), sending real requests through System.Net.Http.HttpClient.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Request.Settings;

namespace Best.HTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    public class HTTPRequest
    {
        // One client per connect timeout; the whole-request timeout is applied per request.
        private static readonly ConcurrentDictionary<TimeSpan, HttpClient> Clients = new ConcurrentDictionary<TimeSpan, HttpClient>();

        private readonly HttpMethod _method;
        private readonly Uri _uri;
        private readonly OnRequestFinishedDelegate _callback;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();
        public UploadSettings UploadSettings { get; } = new UploadSettings();

        private HTTPRequest(HttpMethod method, string url, OnRequestFinishedDelegate callback)
        {
            _method = method;
            _uri = new Uri(url);
            _callback = callback;
        }

        public static HTTPRequest CreateGet(string url, OnRequestFinishedDelegate callback)
        {
            return new HTTPRequest(HttpMethod.Get, url, callback);
        }

        public static HTTPRequest CreatePost(string url, OnRequestFinishedDelegate callback)
        {
            return new HTTPRequest(HttpMethod.Post, url, callback);
        }

        /// <summary>Sets a header, replacing any earlier value of the same name.</summary>
        public void SetHeader(string name, string value)
        {
            _headers[name] = value;
        }

        /// <summary>Starts the request; the callback is posted to the caller's synchronization context.</summary>
        public HTTPRequest Send()
        {
            // Best HTTP calls its callbacks on Unity's main thread; this stub instead posts them
            // to the context current at Send, and with no context the callback runs on the
            // thread-pool thread that finished the request.
            SynchronizationContext context = SynchronizationContext.Current;
            _ = RunAsync(context);
            return this;
        }

        private async Task RunAsync(SynchronizationContext context)
        {
            HTTPResponse response = null;
            Stream upload = UploadSettings.UploadStream;
            try
            {
                HttpClient client = Clients.GetOrAdd(TimeoutSettings.ConnectTimeout, t => new HttpClient(
                    new SocketsHttpHandler { ConnectTimeout = t }) { Timeout = Timeout.InfiniteTimeSpan });
                using (HttpRequestMessage message = new HttpRequestMessage(_method, _uri))
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeoutSettings.Timeout))
                {
                    if (upload != null)
                        message.Content = new StreamContent(upload);
                    else if (_method == HttpMethod.Post)
                        message.Content = new ByteArrayContent(Array.Empty<byte>());
                    foreach (KeyValuePair<string, string> header in _headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage answer = await client.SendAsync(message, cts.Token).ConfigureAwait(false))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        response = new HTTPResponse((int)answer.StatusCode, data);
                    }
                }
            }
            catch (Exception e)
            {
                // No HTTP status arrived (connection failure, timeout): the callback gets a null response.
                Console.Error.WriteLine("HTTPRequest " + _method + " " + _uri + " failed: " + e.Message);
            }
            finally
            {
                upload?.Dispose();
            }

            if (_callback == null)
                return;
            if (context != null)
                context.Post(_ => _callback(this, response), null);
            else
                _callback(this, response);
        }
    }
}
