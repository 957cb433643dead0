/*
 * Sends text to a Nayax device over a serial port and raises ResponseReceived once for each
 * complete non-blank line it reads back. ConnectAsync opens the port and attaches the read and
 * error handlers, and Disconnect detaches them, closes and disposes the port, and clears the
 * partial-line buffer. Incoming text is joined under a lock and split on line breaks; the
 * unfinished last piece is kept for the next read. Once disposed, connecting and sending throw.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace WelsaTro.Nayax
{
    internal sealed class NayaxUsbConnection : INayaxTransport, IDisposable
    {
        private readonly string _portName;
        private readonly int _baudRate;
        private readonly Encoding _encoding;
        /// <summary>
        /// Holds the unfinished tail of the last read until its line break arrives.
        /// </summary>
        private readonly StringBuilder _readBuffer;
        private readonly object _readLock;
        private SerialPort _serialPort;
        private bool _disposed;

        public event Action<string> ResponseReceived;
        public event Action<string> ErrorReceived;

        public NayaxUsbConnection(string portName, int baudRate)
        {
            _portName = portName;
            _baudRate = baudRate;
            _encoding = Encoding.UTF8;
            _readBuffer = new StringBuilder();
            _readLock = new object();
        }

        public bool IsConnected => _serialPort != null && _serialPort.IsOpen;

        /// <summary>
        /// Completes synchronously; an already-open port returns at once without reopening.
        /// </summary>
        public Task ConnectAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ThrowIfDisposed();

            if (IsConnected)
            {
                return Task.CompletedTask;
            }

            // A port left from a failed open is released first.
            Disconnect();
            // No parity, 8 data bits, 1 stop bit, UTF-8, and infinite read and write timeouts.
            _serialPort = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One)
            {
                Encoding = _encoding,
                ReadTimeout = -1,
                WriteTimeout = -1
            };

            _serialPort.DataReceived += OnSerialDataReceived;
            _serialPort.ErrorReceived += OnSerialErrorReceived;

            _serialPort.Open();

            // Cancellation is only checked after Open returns; the open itself cannot be
            // interrupted.
            if (cancellationToken.IsCancellationRequested)
            {
                Disconnect();
                cancellationToken.ThrowIfCancellationRequested();
            }

            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            if (_serialPort == null)
            {
                return;
            }

            try
            {
                try
                {
                    // Handlers are detached before closing, so no read event arrives for a port
                    // being torn down.
                    _serialPort.DataReceived -= OnSerialDataReceived;
                    _serialPort.ErrorReceived -= OnSerialErrorReceived;

                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }
                }
                catch
                {
                    // Best-effort close.
                }
            }
            finally
            {
                // Runs even if closing throws, so the port is always disposed and set to null.
                _serialPort.Dispose();
                _serialPort = null;
                // A partial line from this session is not carried into the next one.
                lock (_readLock) _readBuffer.Clear();
            }
        }

        public Task SendAsync(string payload, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ThrowIfDisposed();

            if (!IsConnected)
            {
                throw new InvalidOperationException("USB serial connection is not open.");
            }

            cancellationToken.ThrowIfCancellationRequested();
            // A null payload writes an empty string; no line ending is added, so the caller
            // supplies any terminator.
            _serialPort.Write(payload ?? string.Empty);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before Disconnect, so a second call returns at once.
            _disposed = true;
            Disconnect();
        }

        private void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string incoming = _serialPort.ReadExisting();
                if (string.IsNullOrEmpty(incoming))
                {
                    return;
                }

                lock (_readLock)
                {
                    _readBuffer.Append(incoming);

                    string buffer = _readBuffer.ToString();
                    // "\r\n" is listed before "\n", so a CRLF counts as one break. For example,
                    // "A\r\nB\nC" yields A and B, and C stays buffered.
                    string[] lines = buffer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                    for (int i = 0; i < lines.Length - 1; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(lines[i]))
                        {
                            ResponseReceived?.Invoke(lines[i]);
                        }
                    }

                    _readBuffer.Clear();
                    _readBuffer.Append(lines[lines.Length - 1]);
                }
            }
            catch (Exception ex)
            {
                // Read failures are raised as events because this runs on the port's event thread,
                // where a thrown exception would not reach a caller.
                ErrorReceived?.Invoke("USB read error: " + ex.Message);
            }
        }

        private void OnSerialErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            ErrorReceived?.Invoke("USB serial error: " + e.EventType);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(NayaxUsbConnection));
            }
        }
    }
}
