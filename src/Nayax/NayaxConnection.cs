/*
 * Puts a TCP link and a USB port link to a payment device behind one facade. The constructor picks
 * the transport by comparing a trimmed type string, ignoring case, against the TCP and USB
 * constants. ConnectAsync, SendAsync and Disconnect then forward to that transport, and its events
 * are raised again through the facade's own ResponseReceived and ErrorReceived. The TCP transport
 * connects, starts a background loop that reads the socket and raises the decoded UTF-8 text, and
 * uses a lock so writes don't overlap. Connect failures, read failures and a closed peer tear the
 * connection down and go out through ErrorReceived. After Dispose, connect and send throw
 * ObjectDisposedException, while Disconnect does nothing.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;


namespace WelsaTro.Nayax
{
    /// <summary>
    /// Owns the transport it creates, and disposes of it in Dispose.
    /// </summary>
    public sealed class NayaxConnection : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and not null afterwards, because every other connection type
        /// throws before this field would stay unset.
        /// </summary>
        private readonly INayaxTransport _transport;
        private bool _disposed;

        public event Action<string> ResponseReceived;
        public event Action<string> ErrorReceived;

        /// <summary>
        /// usbBaudRate defaults to 115200. TCP ignores the USB port and baud rate, and USB ignores
        /// the IP address and TCP port.
        /// </summary>
        public NayaxConnection(string connectionType, string ipAddress, int tcpPort, string usbPort, int usbBaudRate = 115200)
        {
            // A null type becomes empty and outer whitespace is trimmed, so " tcp " matches TCP,
            // while null or empty falls through to the ArgumentException at the end.
            string normalizedType = (connectionType ?? string.Empty).Trim();


            if (string.Equals(normalizedType, NayaxConnectionType.TCP, StringComparison.OrdinalIgnoreCase))
            {
                // This rejects only a null, empty or whitespace address; any other text, and any
                // port value, goes to the TCP transport as given.
                if (string.IsNullOrWhiteSpace(ipAddress))
                {
                    throw new ArgumentException("TCP requires a valid IP address.", nameof(ipAddress));
                }

                _transport = new NayaxTcpConnection(ipAddress, tcpPort);
            }
            else if (string.Equals(normalizedType, NayaxConnectionType.USB, StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(usbPort))
                {
                    throw new ArgumentException("USB requires a valid port name (example: COM3).", nameof(usbPort));
                }

                _transport = new NayaxUsbConnection(usbPort, usbBaudRate);
            }
            else
            {
                throw new ArgumentException("ConnectionType must be either TCP or USB.", nameof(connectionType));
            }

            // Subscribing private handlers, instead of the caller's delegates, lets Dispose detach
            // exactly these two subscriptions. Handlers added to this facade at any time still see
            // every later event.
            _transport.ResponseReceived += HandleResponseReceived;
            _transport.ErrorReceived += HandleErrorReceived;
        }

        public bool IsConnected
        {
            get { return _transport.IsConnected; }
        }

        /// <summary>
        /// Opens a connection using the settings filled in the constructor.
        /// </summary>
        public Task ConnectAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Checked here rather than left to the transport, so the exception names this class.
            ThrowIfDisposed();
            return _transport.ConnectAsync(cancellationToken);
        }

        public void Disconnect()
        {
            // Unlike connect and send, a disconnect after Dispose is a silent no-op, because
            // Dispose has already closed the transport.
            if (_disposed)
            {
                return;
            }

            _transport.Disconnect();
        }

        public Task SendAsync(string payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();
            return _transport.SendAsync(payload, cancellationToken);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before teardown, so a repeated call returns at the check above.
            _disposed = true;

            // Unsubscribing first means events raised while the transport shuts down no longer
            // reach this facade's subscribers.
            _transport.ResponseReceived -= HandleResponseReceived;
            _transport.ErrorReceived -= HandleErrorReceived;
            _transport.Dispose();
        }

        private void HandleResponseReceived(string response)
        {
            // Copying the delegate to a local means a subscriber that detaches between the null
            // check and the call cannot cause a null invocation.
            var handler = ResponseReceived;
            if (handler != null)
            {
                handler(response);
            }
        }

        private void HandleErrorReceived(string error)
        {
            var handler = ErrorReceived;
            if (handler != null)
            {
                handler(error);
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(NayaxConnection));
            }
        }
    }

    /// <summary>
    /// Keeps one TcpClient, one NetworkStream and one background read loop per connection, with
    /// writes guarded by a lock.
    /// </summary>
    internal sealed class NayaxTcpConnection : INayaxTransport, IDisposable
    {
        private readonly string _ipAddress;
        private readonly int _port;
        /// <summary>
        /// Lets only one SendAsync write at a time, so bytes from concurrent sends cannot
        /// interleave on the stream.
        /// </summary>
        private readonly object _writeLock;
        private readonly System.Text.Encoding _encoding;

        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Stops the read loop of the current connection. A new one is made on each connect, and
        /// Disconnect clears it.
        /// </summary>
        private CancellationTokenSource _readCts;
        private bool _disposed;

        public event Action<string> ResponseReceived;
        public event Action<string> ErrorReceived;

        public NayaxTcpConnection(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;
            _writeLock = new object();
            _encoding = System.Text.Encoding.UTF8;
        }

        public bool IsConnected
        {
            get
            {
                // TcpClient.Connected reflects the last socket operation, so this can stay true
                // after the peer drops until a read or write fails.
                return _client != null && _client.Connected && _stream != null;
            }
        }

        public async Task ConnectAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();

            // Connecting while already connected is a no-op, so a second call doesn't replace a
            // live client.
            if (IsConnected)
            {
                return;
            }

            // A fresh client is made for each attempt, because a closed TcpClient cannot be opened
            // again.
            _client = new TcpClient();

            try
            {
                // Closing the client on cancellation makes the pending ConnectAsync fail.
                // Disposing the registration once connected means a later cancel won't close the
                // live socket.
                using (cancellationToken.Register(() => _client.Close()))
                {
                    await _client.ConnectAsync(_ipAddress, _port).ConfigureAwait(false);
                }

                _stream = _client.GetStream();
                // Each connection gets its own token, so Disconnect stops only this connection's
                // loop.
                _readCts = new CancellationTokenSource();
                CancellationToken readToken = _readCts.Token;
                // The read task is not awaited: ConnectAsync returns once the loop is started, and
                // the loop reports its own failures through ErrorReceived.
                Task.Run(() => ReadLoop(readToken));
            }
            catch (Exception ex)
            {
                // Tears down the partial state before reporting, then rethrows the original
                // exception to the caller; a cancelled connect throws OperationCanceledException
                // and is not reported.
                Disconnect();
                cancellationToken.ThrowIfCancellationRequested();
                var errorHandler = ErrorReceived;
                if (errorHandler != null)
                {
                    errorHandler("TCP connect failed: " + ex.Message);
                }
                throw;
            }
        }

        public void Disconnect()
        {
            // Cancelling before the stream closes marks the loop as stopping. The exception that
            // its blocked Read then throws is therefore ignored rather than reported.
            if (_readCts != null)
            {
                _readCts.Cancel();
                _readCts.Dispose();
                _readCts = null;
            }

            // The stream and the client each close in their own try with an empty catch, so a
            // failure on the stream still lets the client close, and both fields end up null.
            try
            {
                if (_stream != null)
                {
                    _stream.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _stream = null;
            }

            try
            {
                if (_client != null)
                {
                    _client.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _client = null;
            }
        }

        public async Task SendAsync(string payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfDisposed();

            if (!IsConnected)
            {
                throw new InvalidOperationException("TCP connection is not open.");
            }

            if (payload == null)
            {
                payload = string.Empty;
            }

            // A null payload is sent as zero bytes. Encoding happens outside the lock, so only the
            // write and flush are held there.
            byte[] bytes = _encoding.GetBytes(payload);

            lock (_writeLock)
            {
                // Cancellation is checked once, before writing; a write already under way runs to
                // the end.
                cancellationToken.ThrowIfCancellationRequested();
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }

            // Awaiting a completed task never yields, so the returned Task is already complete, or
            // faulted, when SendAsync returns.
            await Task.CompletedTask.ConfigureAwait(false);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // The disposed flag is set first, so ConnectAsync and SendAsync reject every later
            // call.
            Disconnect();
        }

        private void ReadLoop(CancellationToken cancellationToken)
        {
            // Reads take up to 4096 bytes at a time, and GetMaxCharCount sizes the char buffer so
            // one decoded read always fits.
            byte[] buffer = new byte[4096];
            char[] chars = new char[_encoding.GetMaxCharCount(buffer.Length)];
            System.Text.Decoder decoder = _encoding.GetDecoder();

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Disconnect on another thread sets _stream to null, so this ends the loop if
                    // the connection was torn down between reads.
                    if (_stream == null)
                    {
                        return;
                    }

                    int bytesRead = _stream.Read(buffer, 0, buffer.Length);
                    // Zero bytes means the peer closed the connection, and the loop ends after
                    // clearing the connection and reporting it.
                    if (bytesRead <= 0)
                    {
                        // Disconnect runs only when this loop wasn't cancelled, because a local
                        // disconnect has already cleared the fields. The closed message is raised
                        // in both cases.
                        if (!cancellationToken.IsCancellationRequested) Disconnect();
                        var errorHandler = ErrorReceived;
                        if (errorHandler != null)
                        {
                            errorHandler("TCP connection closed by remote host.");
                        }
                        return;
                    }

                    // The decoder keeps the start of a multi-byte UTF-8 character split across two
                    // reads until the rest arrives.
                    string response = new string(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                    // A read that holds only the start of a multi-byte character decodes to an
                    // empty string, which is not raised.
                    if (!string.IsNullOrEmpty(response))
                    {
                        var handler = ResponseReceived;
                        if (handler != null)
                        {
                            // Handlers run on the read task's thread, and the next Read waits
                            // until they return.
                            handler(response);
                        }
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // A read error after a local cancel comes from closing the stream and is
                    // dropped. Otherwise the connection is torn down and the error reported.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        Disconnect();
                        var errorHandler = ErrorReceived;
                        if (errorHandler != null)
                        {
                            errorHandler("TCP read error: " + ex.Message);
                        }
                    }
                    return;
                }
                catch (ObjectDisposedException)
                {
                    // Thrown when the stream is closed under a blocked read; the loop ends without
                    // reporting.
                    return;
                }
                catch (Exception ex)
                {
                    // Other exceptions, including any thrown by a ResponseReceived handler, end
                    // the loop and are reported, but this path does not tear the connection down.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        var errorHandler = ErrorReceived;
                        if (errorHandler != null)
                        {
                            errorHandler("TCP unexpected read error: " + ex.Message);
                        }
                    }
                    return;
                }
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(NayaxTcpConnection));
            }
        }
    }
}
