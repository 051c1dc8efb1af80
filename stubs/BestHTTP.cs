// Stand-in for BestHTTP, written from the game's calls: HTTPRequest hands on to System.Net.Http.HttpClient, callbacks run on the engine's frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPResponse
    {
        public int StatusCode;
        public string Message;
        public byte[] Data;

        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

        public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
    }

    public class HTTPRequest
    {
        static readonly HttpRequestOptionsKey<TimeSpan> connectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        /// <summary>
        /// Cookies are off, so Set-Cookie replies are neither stored nor sent back, whereas
        /// BestHTTP keeps cookies by default.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, ConnectCallback = Connect }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public Uri Uri;
        public HTTPMethods MethodType;
        public OnRequestFinishedDelegate Callback;
        public OnDownloadProgressDelegate OnProgress;
        public object Tag;
        public byte[] RawData;
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Ignored here: nothing is cached, so every Send goes to the network, whereas BestHTTP can
        /// answer from its local cache unless this is set.
        /// </summary>
        public bool DisableCache;
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource cancel;
        int sendNumber;

        public HTTPRequest(Uri p_uri) : this(p_uri, HTTPMethods.Get, null) { }
        public HTTPRequest(Uri p_uri, OnRequestFinishedDelegate p_callback) : this(p_uri, HTTPMethods.Get, p_callback) { }

        public HTTPRequest(Uri p_uri, HTTPMethods p_method, OnRequestFinishedDelegate p_callback)
        {
            Uri = p_uri;
            MethodType = p_method;
            Callback = p_callback;
        }

        public void AddHeader(string p_name, string p_value) { headers.Add(new KeyValuePair<string, string>(p_name, p_value)); }

        public void RemoveHeaders() { headers.Clear(); }

        public HTTPRequest Send()
        {
            cancel?.Cancel();
            cancel = new CancellationTokenSource();
            int number = ++sendNumber;
            State = HTTPRequestStates.Processing;
            Response = null;
            Exception = null;
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            if (RawData != null) message.Content = new ByteArrayContent(RawData);
            foreach (KeyValuePair<string, string> header in headers)
            {
                bool isContent = header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
                if (isContent && message.Content == null) continue;
                if (isContent || !message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            message.Options.Set(connectTimeoutKey, ConnectTimeout);
            EngineHost.BeginExternal();
            Task.Run(() => Run(message, number, cancel.Token));
            return this;
        }

        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished) return;
            // Bumping sendNumber drops the pending result, so Callback never runs for an aborted
            // request; BestHTTP still calls it, with State Aborted and a null response.
            sendNumber++;
            cancel?.Cancel();
            State = HTTPRequestStates.Aborted;
        }

        async Task Run(HttpRequestMessage p_message, int p_number, CancellationToken p_abort)
        {
            HTTPResponse response = null;
            HTTPRequestStates state = HTTPRequestStates.Finished;
            Exception error = null;
            using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(p_abort))
            {
                timeout.CancelAfter(Timeout);
                try
                {
                    using (HttpResponseMessage reply = await client.SendAsync(p_message, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
                    {
                        response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Message = reply.ReasonPhrase };
                        long length = reply.Content.Headers.ContentLength ?? -1;
                        MemoryStream data = new MemoryStream();
                        using (Stream stream = await reply.Content.ReadAsStreamAsync(timeout.Token))
                        {
                            byte[] buffer = new byte[65536];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, timeout.Token)) > 0)
                            {
                                data.Write(buffer, 0, read);
                                long downloaded = data.Length;
                                if (OnProgress != null) EngineHost.Post(() => { if (p_number == sendNumber) OnProgress?.Invoke(this, downloaded, length); });
                            }
                        }
                        response.Data = data.ToArray();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                    response = null;
                    if (p_abort.IsCancellationRequested) { EngineHost.EndExternal(); return; }
                    state = e is ConnectTimeoutException || e.InnerException is ConnectTimeoutException ? HTTPRequestStates.ConnectionTimedOut
                        : timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
                }
            }
            EngineHost.Post(() =>
            {
                if (p_number != sendNumber) return;
                State = state;
                Response = response;
                Exception = error;
                Callback?.Invoke(this, response);
            });
            EngineHost.EndExternal();
        }

        class ConnectTimeoutException : Exception { }

        static async ValueTask<Stream> Connect(SocketsHttpConnectionContext p_context, CancellationToken p_token)
        {
            TimeSpan limit;
            if (!p_context.InitialRequestMessage.Options.TryGetValue(connectTimeoutKey, out limit)) limit = TimeSpan.FromSeconds(20);
            Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (CancellationTokenSource connect = CancellationTokenSource.CreateLinkedTokenSource(p_token))
            {
                connect.CancelAfter(limit);
                try
                {
                    await socket.ConnectAsync(p_context.DnsEndPoint, connect.Token);
                }
                catch (OperationCanceledException) when (!p_token.IsCancellationRequested)
                {
                    socket.Dispose();
                    throw new ConnectTimeoutException();
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }
            return new NetworkStream(socket, true);
        }
    }
}
