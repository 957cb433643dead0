using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelsaTro.Monex
{
    /// <summary>
    /// Sends one request per connection: each queued request opens a fresh socket, writes one
    /// newline-terminated ASCII line and reads until a final reply, then closes.
    /// </summary>
    internal class MonexTCP : IDisposable
    {
        /// <summary>
        /// Applies per request from the moment it is enqueued, so time spent waiting in the queue
        /// counts against the 90 seconds.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(90);
        // After a final response code has been seen, stop reading once the socket has been quiet this long.
        private static readonly TimeSpan PostFinalResponseQuietWindow = TimeSpan.FromSeconds(3);

        private readonly string IpAddress;
        private readonly int PortNumber;
        private readonly Encoding WireEncoding;

        private TcpClient Client;
        private NetworkStream Stream;
        private readonly object Sync = new object();
        private readonly object QueueSync = new object();
        private readonly Queue<RequestItem> RequestQueue = new Queue<RequestItem>();
        private bool Disposed;
        private bool ProcessingQueue;

        /// <summary>Fires when the TCP socket is established.</summary>
        public event Action TcpConnected;

        /// <summary>Fires after a complete response is assembled and before disconnect.</summary>
        public event Action<string> ResponseDataReceived;

        /// <summary>Fires before each outbound request payload is written to the socket.</summary>
        public event Action<string> OutgoingDataSending;

        /// <summary>Fires after the TCP socket has been closed or disconnected.</summary>
        public event Action TcpDisconnected;

        /// <summary>Fires when a socket/protocol error prevents a complete response.</summary>
        public event Action<Exception> TcpError;

        internal MonexTCP(string IpAddress, int PortNumber)
        {
            this.IpAddress = IpAddress;
            this.PortNumber = PortNumber;
            this.WireEncoding = Encoding.ASCII;
        }

        private void EnsureNotDisposed()
        {
            if (Disposed) throw new ObjectDisposedException(nameof(MonexTCP));
        }

        /// <summary>
        /// A request that times out completes with null rather than faulting; only the caller's own
        /// token yields a cancelled task. The timeout and linked sources are owned by the
        /// RequestItem and disposed once it completes.
        /// </summary>
        public Task<string> EnqueueRequest(string request, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            // Continuations run asynchronously so a caller awaiting the result cannot run inline
            // on the queue loop and stall the next request.
            TaskCompletionSource<string> completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(RequestTimeout);
            CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token);
            RequestItem item = new RequestItem(request, cancellationToken, timeoutTokenSource, linkedTokenSource, completion);

            bool shouldStartQueue = false;
            lock (QueueSync)
            {
                RequestQueue.Enqueue(item);
                // Only the caller that flips ProcessingQueue from false starts the loop, so at
                // most one loop runs; the flag is cleared under the same lock when the queue is
                // found empty.
                if (!ProcessingQueue)
                {
                    ProcessingQueue = true;
                    shouldStartQueue = true;
                }
            }

            // Not awaited: the loop runs in the background and reports through each item's
            // completion.
            if (shouldStartQueue) ProcessQueueAsync();
            return completion.Task;
        }

        /// <summary>
        /// Completes queued requests that have not been written to the socket yet with a null result.
        /// The request currently in flight is left to finish.
        /// </summary>
        public int DrainPendingQueue()
        {
            EnsureNotDisposed();

            List<RequestItem> drained = new List<RequestItem>();
            lock (QueueSync)
            {
                while (RequestQueue.Count > 0)
                {
                    drained.Add(RequestQueue.Dequeue());
                }
            }

            foreach (RequestItem item in drained)
            {
                item.Completion.TrySetResult(null);
                item.Dispose();
            }

            return drained.Count;
        }

        /// <summary>
        /// Attempts to send a short one-way priority payload, such as Cancel, over the currently
        /// connected TCP stream without waiting for the already-running request response and without using
        /// SafeCloseNoLock. A false return means no socket was available and the caller should fall back
        /// to the normal queued request path.
        /// </summary>
        public async Task<bool> TrySendOnOpenSocketAsync(string request, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            NetworkStream activeStream;
            TcpClient activeClient;
            lock (Sync)
            {
                activeClient = Client;
                activeStream = Stream;
            }

            // Returns false when no request is in flight, because MakeRequestInternal closes and
            // nulls the socket after every request.
            if (activeClient == null || activeStream == null || !activeClient.Connected || !activeStream.CanWrite) return false;

            // Same newline framing as SendAsync, so the payload reaches the terminal as a separate
            // line.
            string wireRequest = request.EndsWith("\n", StringComparison.Ordinal) ? request : request + "\n";
            byte[] bytes = WireEncoding.GetBytes(wireRequest);
            try
            {
                OutgoingDataSending?.Invoke(wireRequest);
                await activeStream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
                await activeStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                Console.WriteLine("[MonexTCP] Sent priority payload on open socket: " + wireRequest);
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Processes queued requests one at a time. This keeps status polling and card transactions
        /// from racing each other with overlapping TCP/JSON responses.
        /// </summary>
        private async Task ProcessQueueAsync()
        {
            while (true)
            {
                RequestItem item;
                lock (QueueSync)
                {
                    if (RequestQueue.Count == 0)
                    {
                        ProcessingQueue = false;
                        break;
                    }
                    item = RequestQueue.Dequeue();
                }

                // Items cancelled or timed out while queued are completed without ever connecting.
                if (item.LinkedToken.IsCancellationRequested)
                {
                    // Timeout alone maps to a null result; if the caller cancelled, the task is
                    // cancelled even when the timeout also fired.
                    if (item.TimeoutToken.IsCancellationRequested && !item.CancellationToken.IsCancellationRequested)
                        item.Completion.TrySetResult(null);
                    else
                        item.Completion.TrySetCanceled(item.CancellationToken);
                    item.Dispose();
                    continue;
                }

                try
                {
                    // Awaited before dequeuing the next item, so only one socket exchange is ever
                    // active per instance.
                    string response = await MakeRequestInternal(item.Request, item.LinkedToken).ConfigureAwait(false);
                    item.Completion.TrySetResult(response);
                }
                catch (OperationCanceledException oce)
                {
                    // A SocketException is turned into a null result inside MakeRequestInternal,
                    // so callers see null for both timeouts and connection failures.
                    if (item.TimeoutToken.IsCancellationRequested && !item.CancellationToken.IsCancellationRequested)
                        item.Completion.TrySetResult(null);
                    else
                        item.Completion.TrySetCanceled(oce.CancellationToken);
                }
                catch (Exception ex)
                {
                    item.Completion.TrySetException(ex);
                }
                finally
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Performs one request against the protected socket stream. Only ProcessQueueAsync
        /// calls this after dequeuing the protected request state.
        /// </summary>
        private async Task<string> MakeRequestInternal(string request, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            // A null request is sent as a bare newline.
            if (request == null) request = string.Empty;

            try
            {
                Console.WriteLine("[MonexTCP] Begin request for " + IpAddress + ":" + PortNumber);
                await ConnectAsync(cancellationToken).ConfigureAwait(false);
                await SendAsync(request, cancellationToken).ConfigureAwait(false);
                string response = await ReceiveUntilTerminatorAsync(cancellationToken).ConfigureAwait(false);
                // Not raised when the socket closed without any data, since the receive returns
                // null for an empty buffer.
                if (response != null) ResponseDataReceived?.Invoke(response);
                return response;
            }
            catch (OperationCanceledException)
            {
                // cancellation is expected when app shutdown/timeouts happen
                SafeClose();
                TcpDisconnected?.Invoke();
                throw;
            }
            catch (SocketException ex)
            {
                TcpError?.Invoke(ex);
                SafeClose();
                TcpDisconnected?.Invoke();
                return null;
            }
            catch (Exception ex)
            {
                TcpError?.Invoke(ex);
                SafeClose();
                TcpDisconnected?.Invoke();
                throw;
            }
            finally
            {
                // Always close after each request, leaving reconnection to a later helper/request.
                SafeClose();
                TcpDisconnected?.Invoke();
            }
        }

        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            lock (Sync)
            {
                // Any socket left from an earlier request is closed first so Client and Stream
                // always refer to the same connection.
                if (Client != null || Stream != null)
                {
                    // Recreate on reconnect
                    SafeCloseNoLock();
                }

                Client = new TcpClient { NoDelay = true };
            }

            Console.WriteLine("[MonexTCP] Connecting to " + IpAddress + ":" + PortNumber);

            // Race the connect against cancellation; if cancelled mid-connect, close the client
            Task connectTask = Client.ConnectAsync(IpAddress, PortNumber);
            Task cancelTask = Task.Delay(Timeout.Infinite, cancellationToken);

            Task completed = await Task.WhenAny(connectTask, cancelTask).ConfigureAwait(false);
            if (completed == cancelTask)
            {
                // Closing the client makes the abandoned connect attempt fail rather than linger.
                SafeClose();
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Rethrows any connect failure, such as a SocketException for a refused connection.
            await connectTask.ConfigureAwait(false);

            Stream = Client.GetStream();
            Console.WriteLine("[MonexTCP] Connected.");
            TcpConnected?.Invoke();
        }

        private async Task SendAsync(string request, CancellationToken cancellationToken)
        {
            if (Stream == null) throw new InvalidOperationException("Not connected.");

            // Ensure the message is newline-terminated.
            string wireRequest = request.EndsWith("\n", StringComparison.Ordinal) ? request : request + "\n";
            Console.WriteLine("[MonexTCP] Sending payload: " + wireRequest);
            OutgoingDataSending?.Invoke(wireRequest);
            byte[] bytes = WireEncoding.GetBytes(wireRequest);

            await Stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
            await Stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads until the socket closes, or until the socket has been quiet for a short window
        /// after a complete JSON object with a final response code has been received.
        /// </summary>
        private async Task<string> ReceiveUntilTerminatorAsync(CancellationToken cancellationToken)
        {
            if (Stream == null) throw new InvalidOperationException("Not connected.");

            // Chunks are decoded one by one; with ASCII each byte is one character, so a read
            // boundary never splits a character.
            byte[] buffer = new byte[8192];
            StringBuilder sb = new StringBuilder();
            bool sawFinalResponseCode = false;

            while (true)
            {
                Task<int> readTask = Stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                // Before a final code is seen, only data, a remote close or cancellation ends the
                // wait; afterwards 3 seconds of silence also ends it. A new delay is created on
                // each pass, so every chunk restarts the quiet window.
                Task delayTask = sawFinalResponseCode
                    ? Task.Delay(PostFinalResponseQuietWindow, cancellationToken)
                    : Task.Delay(Timeout.Infinite, cancellationToken);

                Task completed = await Task.WhenAny(readTask, delayTask).ConfigureAwait(false);
                // When the delay wins, the pending read is left outstanding; closing the socket
                // afterwards ends it. A cancellation before any final code ends the request as
                // cancelled rather than returning what was read so far.
                if (completed == delayTask)
                {
                    if (!sawFinalResponseCode) cancellationToken.ThrowIfCancellationRequested();
                    Console.WriteLine("[MonexTCP] Final response quiet window elapsed.");
                    break;
                }

                int read = await readTask.ConfigureAwait(false);
                if (read == 0)
                {
                    Console.WriteLine("[MonexTCP] Remote closed connection.");
                    break;
                }

                string chunk = WireEncoding.GetString(buffer, 0, read);
                Console.WriteLine("[MonexTCP] Received chunk (" + read + " bytes): " + chunk);
                sb.Append(chunk);
                string responseBuffer = sb.ToString();
                // The whole buffer is rescanned on every chunk so objects split across reads are
                // still found once complete.
                if (ContainsFinalResponseCode(responseBuffer))
                {
                    sawFinalResponseCode = true;
                }
            }

            // Null means nothing at all was received.
            string fullResponse = sb.Length == 0 ? null : sb.ToString();
            Console.WriteLine("[MonexTCP] Final response: " + (fullResponse == null ? "<null>" : fullResponse));
            return fullResponse;
        }

        /// <summary>
        /// The buffer may hold several JSON objects. Detect a terminal response by checking complete
        /// top-level JSON objects, not just the overall string shape.
        /// </summary>
        private static bool ContainsFinalResponseCode(string payload)
        {
            if (string.IsNullOrEmpty(payload)) return false;

            foreach (string jsonObject in ExtractJsonObjects(payload))
            {
                try
                {
                    // Any object anywhere in the buffer carrying a final code is enough, even if
                    // other objects precede or follow it.
                    JObject obj = JObject.Parse(jsonObject);
                    string code = obj["code"]?.ToString();
                    if (IsFinalResponseCode(code)) return true;
                }
                catch
                {
                    // ignore incomplete or malformed object(s)
                }
            }
            return false;
        }

        private static bool IsFinalResponseCode(string code)
        {
            return string.Equals(code, "1000", StringComparison.Ordinal)
                || string.Equals(code, "1002", StringComparison.Ordinal)
                || string.Equals(code, "2101", StringComparison.Ordinal);
        }

        /// <summary>
        /// Yields each complete top-level {...} span, tracking brace depth outside string literals
        /// so braces inside strings are skipped. Example: "x{\"a\":\"}\"}{" yields only {"a":"}"};
        /// the trailing unclosed brace yields nothing.
        /// </summary>
        private static IEnumerable<string> ExtractJsonObjects(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;

            int depth = 0;
            int start = -1;
            bool inString = false;
            bool escape = false;

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];

                if (inString)
                {
                    // The character after a backslash is consumed, so \" does not end the string.
                    if (escape)
                    {
                        escape = false;
                    }
                    else if (ch == '\\')
                    {
                        escape = true;
                    }
                    else if (ch == '"')
                    {
                        inString = false;
                    }
                    continue;
                }

                if (ch == '"')
                {
                    inString = true;
                    continue;
                }

                if (ch == '{')
                {
                    if (depth == 0) start = i;
                    depth++;
                }
                else if (ch == '}')
                {
                    depth--;
                    // start >= 0 guards against a stray closing brace before any opening one;
                    // depth still goes negative in that case.
                    if (depth == 0 && start >= 0)
                    {
                        int len = i - start + 1;
                        yield return text.Substring(start, len);
                        start = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the TCP stream and client references. Callers must already hold <see cref="Sync"/>;
        /// otherwise use SafeClose.
        /// </summary>
        private void SafeCloseNoLock()
        {
            try { Stream?.Close(); } catch { }
            try { Client?.Close(); } catch { }
            Stream = null;
            Client = null;
        }

        private void SafeClose()
        {
            lock (Sync)
            {
                SafeCloseNoLock();
            }
        }

        public void Dispose()
        {
            // Disposed is a plain field and only blocks new calls; a request already being
            // processed can still run until its socket operation fails.
            if (Disposed) return;
            Disposed = true;
            SafeClose();
        }

        private sealed class RequestItem : IDisposable
        {
            public RequestItem(string request, CancellationToken cancellationToken, CancellationTokenSource timeoutTokenSource, CancellationTokenSource linkedTokenSource, TaskCompletionSource<string> completion)
            {
                Request = request;
                CancellationToken = cancellationToken;
                TimeoutTokenSource = timeoutTokenSource;
                LinkedTokenSource = linkedTokenSource;
                Completion = completion;
            }

            public string Request { get; }
            public CancellationToken CancellationToken { get; }
            public CancellationToken TimeoutToken { get { return TimeoutTokenSource.Token; } }
            public CancellationTokenSource TimeoutTokenSource { get; }
            public CancellationToken LinkedToken { get { return LinkedTokenSource.Token; } }
            public CancellationTokenSource LinkedTokenSource { get; }
            public TaskCompletionSource<string> Completion { get; }

            public void Dispose()
            {
                LinkedTokenSource.Dispose();
                TimeoutTokenSource.Dispose();
            }
        }
    }
}
