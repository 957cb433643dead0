/*
 * Sends payment, status, barcode and cancel requests to a Monex device over a serial port or TCP,
 * and turns the device's JSON replies into callbacks. On USB, CheckPortStatus opens the port and
 * sends a STATUS request. A five-second one-shot timer reopens the port and asks again until an
 * alive code reaches HandleAlive, which then disposes the timer. Serial text builds up in a shared
 * buffer under a lock until ExtractJsonObjects can cut out whole objects. On TCP, each request is
 * queued on MonexTCP and its reply goes through the same parser. Outgoing requests and matching
 * replies are also saved as raw receipts tagged with CurrentPurchase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using WelsaTro.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using WelsaTro.FileApi;

namespace WelsaTro.Monex
{
    // Request framing is identical on both transports: STX + JSON + ETX.
    public class MonexConnection
    {
        /// <summary>
        /// One-shot USB discovery timer. It is set to null once the device answers, and
        /// CheckPortStatus treats null as the signal to start a new discovery round.
        /// </summary>
        private System.Timers.Timer PortCheckTimeout;
        /// <summary>
        /// Stays true from the first alive code until the next CheckPortStatus that finds the timer
        /// gone; HandleAlive uses it to raise PortConnectAction(true) once per round.
        /// </summary>
        public bool PortFound;
        private readonly Terminal _Terminal;
        private readonly string _CloudEndpoint;
        /// <summary>
        /// Set by SendPurchaseRequest; its id tags both the raw receipts and the wire log lines.
        /// </summary>
        private Purchase CurrentPurchase;
        /// <summary>
        /// Keeps serial text between DataReceived events until a whole JSON object has arrived. It
        /// is created only for USB, so it is null on TCP connections.
        /// </summary>
        private readonly StringBuilder _serialBuffer;
        /// <summary>
        /// Serializes access to _serialBuffer from serial event callbacks.
        /// </summary>
        private readonly object _serialLock = new object();
        /// <summary>
        /// Static, so every connection in the process writes to the same rolling wire log.
        /// </summary>
        private static readonly RollingFileLogger FileLog = new RollingFileLogger(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pellarix", "WelsaTro", "Logs"),
            "monex-wire", 250, 200, 104857600L, 30, 50000);
        private readonly string ConnectionType;
        private readonly bool IsUsbConnection;
        private readonly bool IsTcpConnection;

        // USB
        private readonly string USBPort;
        /// <summary>
        /// Replaced with a new instance on every CheckPortStatus. It is null until the first check,
        /// which is why each send path tests it before writing.
        /// </summary>
        private SerialPort _SerialPort;

        // TCP
        private readonly string TcpIpAddress;
        private readonly int TcpPort;
        /// <summary>
        /// Created only for TCP connections; null on USB.
        /// </summary>
        private readonly MonexTCP MonexTCP;

        /// <summary>
        /// HandleMonexJson raises these callbacks on whichever thread delivered the reply: the
        /// serial event thread, or the continuation after a TCP await.
        /// </summary>
        public Action CancelAction { get; set; }
        public Action<int, string, string, string> PreAuthAction { get; set; }
        public Action<int> CompleteAuthAction { get; set; }
        public Action<int, string, string, string> SaleAction { get; set; }
        public Action StatusAction { get; set; }
        public Action<string> BarcodeAction { get; set; }
        public Action<string> ErrorAction { get; set; }
        public Action<bool> PortConnectAction { get; set; }

        // ConnectionType: "USB" or "TCP" (case-insensitive).
        // USB: USBPort is the COM port (19200, Even, 8, 1). TCP: IpAddress/TCPPort address the Monex device.
        public MonexConnection(Terminal Terminal, string CloudEndpoint, string ConnectionType,
            string IpAddress, int TCPPort, string USBPort)
        {
            _Terminal = Terminal;
            _CloudEndpoint = CloudEndpoint;
            CurrentPurchase = default(Purchase);
            // Each callback starts as a no-op, so callers may leave any of them unset.
            BarcodeAction = (string barcode) => { };
            SaleAction = (int amount, string cardType, string paymentId, string receiptData) => { };
            PreAuthAction = (int amount, string cardType, string paymentId, string receiptData) => { };
            CompleteAuthAction = (int amount) => { };
            CancelAction = () => { };
            StatusAction = () => { };
            ErrorAction = (string status) => { };

            // Normalize and validate: only USB and TCP are valid transports.
            string normalizedType = (ConnectionType ?? string.Empty).Trim();
            // The check is case-insensitive on the trimmed value, so " tcp " matches TCP and the
            // field stores the canonical constant.
            if (string.Equals(normalizedType, MonexConnectionType.USB, StringComparison.OrdinalIgnoreCase))
            {
                this.ConnectionType = MonexConnectionType.USB;
                IsUsbConnection = true;
                IsTcpConnection = false;
            }
            else if (string.Equals(normalizedType, MonexConnectionType.TCP, StringComparison.OrdinalIgnoreCase))
            {
                this.ConnectionType = MonexConnectionType.TCP;
                IsUsbConnection = false;
                IsTcpConnection = true;
            }
            else
            {
                // Reached on null, empty or any other value, so no connection is left without a
                // transport.
                throw new ArgumentException("ConnectionType must be either USB or TCP.", nameof(ConnectionType));
            }

            this.USBPort = USBPort;
            this.TcpIpAddress = IpAddress;
            this.TcpPort = TCPPort;
            this.PortConnectAction = (bool connected) => { };
            this.PortFound = false;

            // The timer is created here but stays disabled; only CheckPortStatus starts it.
            InitTimers();

            if (IsUsbConnection)
            {
                // No port is opened here, so on USB CheckPortStatus must run before any send, or
                // sends take the port-not-open path.
                _serialBuffer = new StringBuilder();
            }
            else if (IsTcpConnection)
            {
                Console.WriteLine($"[MonexConnection][TCP] Config -> IP: {TcpIpAddress}, Port: {TcpPort}");
                MonexTCP = new MonexTCP(IpAddress, TCPPort);
                // MonexTCP does the TCP writes itself, so outgoing payloads reach the wire log
                // through this event.
                MonexTCP.OutgoingDataSending += payload => LogWire("TX", payload);
            }
        }

        private void InitTimers()
        {
            // 5000 ms with AutoReset off: the timer fires once per start and must be restarted for
            // each retry.
            PortCheckTimeout = new System.Timers.Timer(5000);
            PortCheckTimeout.Elapsed += new System.Timers.ElapsedEventHandler(TimeoutPort);
            PortCheckTimeout.AutoReset = false;
            PortCheckTimeout.Enabled = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread when no alive code arrived within five seconds. It closes
        /// the port and calls CheckPortStatus, which restarts the timer, so the check repeats about
        /// every five seconds until HandleAlive stops it.
        /// </summary>
        private void TimeoutPort(object sender, System.EventArgs e)
        {
            if (!IsUsbConnection) return;
            if (_SerialPort != null && _SerialPort.IsOpen)
            {
                _SerialPort.Close();
            }
            CheckPortStatus();
        }

        // Port discovery is USB-only; on TCP connections this is a no-op.
        public void CheckPortStatus()
        {
            if (!IsUsbConnection)
            {
                Console.WriteLine($"[MonexConnection] CheckPortStatus ignored for non-USB connection type: {ConnectionType}");
                return;
            }

            if (PortCheckTimeout == null)
            {
                // The device answered an earlier check, so this check waits for it afresh.
                PortFound = false;
                InitTimers();
            }
            try
            {
                // A port left open by an earlier check is closed first so this one can open it.
                if (_SerialPort != null && _SerialPort.IsOpen) _SerialPort.Close();
                // A fresh port object with its own handlers on each check; 19200 baud, even
                // parity, 8 data bits, 1 stop bit.
                _SerialPort = new SerialPort(USBPort, 19200, Parity.Even, 8, StopBits.One);
                _SerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialDataReceived);
                _SerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(SerialErrorReceived);
                _SerialPort.Open();
                // Stop before Start gives a full five-second window from this open, not from an
                // earlier start.
                PortCheckTimeout?.Stop();
                PortCheckTimeout?.Start();
                // The reply arrives later through SerialDataReceived; codes 2002, 2004 or 2000
                // reach HandleAlive and end the retries.
                SendRequest(new MonexRequest(TransactionType.STATUS));
            }
            catch (Exception E)
            {
                // If the port cannot be opened, the failure is reported and the timer is
                // restarted, so the next attempt comes five seconds later.
                SendError("USB Port Check Failed", "Unable to open configured USB port", E.ToString());
                PortConnectAction?.Invoke(false);
                if (PortCheckTimeout != null)
                {
                    PortCheckTimeout.Stop();
                    PortCheckTimeout.Start();
                }
            }
        }

        private void HandleAlive()
        {
            // This runs once per check. Later alive codes do not raise PortConnectAction again.
            if (PortFound) return;
            PortFound = true;
            PortConnectAction?.Invoke(true);
            if (PortCheckTimeout != null)
            {
                // Stopping and disposing the timer ends the retry loop once the device has
                // answered; the next CheckPortStatus creates a new one.
                PortCheckTimeout.Enabled = false;
                PortCheckTimeout?.Stop();
                // A new delegate over the same method compares equal to the one added, so this
                // removes the handler from InitTimers.
                PortCheckTimeout.Elapsed -= new System.Timers.ElapsedEventHandler(TimeoutPort);
                PortCheckTimeout?.Dispose();
                PortCheckTimeout = null;
            }
        }

        public void StartBarcode()
        {
            try
            {
                SendRequest(new MonexRequest(TransactionType.BARCODE));
            }
            catch (Exception E)
            {
                ProgramError Error = new ProgramError()
                {
                    terminal_type = _Terminal.terminal_type,
                    reported_at = System.DateTime.Now.ToString(),
                    terminal_name = _Terminal.name,
                    viewmodel = nameof(MonexConnection),
                    action = "Error Starting Barcode Reading",
                    stacktrace = E.ToString()
                };
                Error.TerminalCreate(_CloudEndpoint, _Terminal);
            }
        }

        public void StopBarcode()
        {
            try
            {
                // CANCEL is rerouted inside SendRequest to CancelActiveRequestAsync, so this stops
                // whatever request is active, not only barcode reading.
                SendRequest(new MonexRequest(TransactionType.CANCEL));
            }
            catch (Exception E)
            {
                ProgramError Error = new ProgramError()
                {
                    terminal_type = _Terminal.terminal_type,
                    reported_at = System.DateTime.Now.ToString(),
                    terminal_name = _Terminal.name,
                    viewmodel = nameof(MonexConnection),
                    action = "Error Stopping Barcode Reading",
                    stacktrace = E.ToString()
                };
                Error.TerminalCreate(_CloudEndpoint, _Terminal);
            }
        }

        public async System.Threading.Tasks.Task CancelActiveRequestAsync()
        {
            try
            {
                // A cancel carries only the type field.
                string json = JsonConvert.SerializeObject(new { type = TransactionType.CANCEL });
                string convertedRequest = BuildMonexFrame(json);
                // The appended suffix matches the "code":"9 check in LogMonexResponse, so the
                // outgoing cancel is saved as a raw receipt.
                LogMonexResponse(convertedRequest + " \"code\":\"9\"");

                if (IsUsbConnection)
                {
                    if (_SerialPort == null || !_SerialPort.IsOpen)
                    {
                        LogWire("EXIT", "USB port is not open. Unsent payload: " + convertedRequest);
                        SendError("USB Request Error", "USB port is not open", "Cannot send request");
                        ErrorAction?.Invoke("USB port is not connected");
                        return;
                    }

                    LogWire("TX", convertedRequest);
                    // On USB nothing is awaited; the device's answer arrives through
                    // SerialDataReceived.
                    _SerialPort.Write(convertedRequest);
                    return;
                }

                if (!IsTcpConnection)
                {
                    return;
                }

                // Requests still waiting in the queue are dropped first, so the cancel is not held
                // behind them.
                int clearedCount = MonexTCP.DrainPendingQueue();
                Console.WriteLine($"[MonexConnection][TCP] Cancel requested. Cleared queued requests: {clearedCount}");

                // If a socket is already open, the cancel is written straight to it and this
                // method returns without reading a reply.
                bool sentImmediately = await MonexTCP.TrySendOnOpenSocketAsync(convertedRequest, System.Threading.CancellationToken.None).ConfigureAwait(false);
                if (sentImmediately)
                {
                    Console.WriteLine("[MonexConnection][TCP] Cancel sent immediately on open socket.");
                    return;
                }

                Console.WriteLine("[MonexConnection][TCP] No open socket. Queueing cancel request.");
                // With no open socket, the cancel goes through the queue like any request, and its
                // reply goes through the normal response handler.
                string response = await MonexTCP.EnqueueRequest(convertedRequest, System.Threading.CancellationToken.None).ConfigureAwait(false);
                Console.WriteLine("[MonexConnection][TCP] Raw cancel response <- " + (response ?? "<null>"));

                if (string.IsNullOrEmpty(response))
                {
                    SendError("TCP Connection Response", "Response is Null or Empty", "Customer Error, code: 9");
                    ErrorAction?.Invoke("No Response from Payment Machine");
                    return;
                }

                HandleMonexResponse(response);
            }
            catch (Exception ex)
            {
                string endpoint = IsTcpConnection ? $"{TcpIpAddress}:{TcpPort}" : "USB";
                SendError("Monex Cancel Failure", "Unable to send cancel request to endpoint " + endpoint, ex.ToString());
                ErrorAction?.Invoke("Unable to connect to payment machine");
            }
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it. Every failure is reported
        /// through SendError and ErrorAction rather than thrown.
        /// </summary>
        public async void SendPurchaseRequest(Transaction Transaction, Purchase Purchase)
        {
            try
            {
                // Set before logging, so the raw receipt for this request already carries the
                // purchase id.
                CurrentPurchase = Purchase;
                MonexRequest MonexRequest = new MonexRequest
                {
                    transactionType = Transaction.Type,
                    transactionAmount = Transaction.Amount,
                    forceDuplicate = false,
                    taxAmount = Transaction.Tax,
                    merchantFee = 0,
                    tipAmount = 0,
                    paymentId = Transaction.Type == TransactionType.INC_AUTH || Transaction.Type == TransactionType.COMPLETE || Transaction.Type == TransactionType.VOID ? Transaction.CurrentPaymentId : null
                };
                string ConvertedRequest = BuildMonexFrame(JsonConvert.SerializeObject(MonexRequest));
                LogMonexResponse(ConvertedRequest + " \"code\":\"9\"");

                if (IsUsbConnection)
                {
                    if (_SerialPort == null || !_SerialPort.IsOpen)
                    {
                        LogWire("EXIT", "USB port is not open. Unsent payload: " + ConvertedRequest);
                        SendError("USB Request Error", "USB port is not open", "Cannot send purchase request");
                        ErrorAction?.Invoke("USB port is not connected");
                        return;
                    }

                    LogWire("TX", ConvertedRequest);
                    // The USB result is not awaited; it comes back later through
                    // SerialDataReceived and HandleMonexJson.
                    _SerialPort.Write(ConvertedRequest);
                }
                else if (IsTcpConnection)
                {
                    Console.WriteLine($"[MonexConnection][TCP] Sending request to {TcpIpAddress}:{TcpPort} -> {ConvertedRequest}");
                    System.Threading.CancellationTokenSource TokenSource = new System.Threading.CancellationTokenSource();
                    System.Threading.CancellationToken Token = TokenSource.Token;
                    // On TCP the reply is awaited here and then parsed by HandleMonexResponse.
                    string response = await MonexTCP.EnqueueRequest(ConvertedRequest, Token);
                    LogWire("RX", response);
                    Console.WriteLine("[MonexConnection][TCP] Raw response <- " + (response ?? "<null>"));

                    if (Token.IsCancellationRequested)
                    {
                        SendError("TCP Connection Response", "Response is Null or Empty", "Connection Severed to TCP, code: 9");
                        ErrorAction?.Invoke("No Response from Payment Machine");
                    }

                    if (string.IsNullOrEmpty(response))
                    {
                        SendError("TCP Connection Response", "Response is Null or Empty", "Customer Error, code: 9");
                        ErrorAction?.Invoke("No Response from Payment Machine");
                        return;
                    }

                    HandleMonexResponse(response);
                }
            }
            catch (Exception ex)
            {
                string endpoint = IsTcpConnection ? $"{TcpIpAddress}:{TcpPort}" : "USB";
                SendError("Monex Request Failure", "Unable to send purchase request to endpoint " + endpoint, ex.ToString());
                ErrorAction?.Invoke("Unable to connect to payment machine");
            }
        }

        public async void SendRequest(MonexRequest MonexRequest)
        {
            try
            {
                // Cancels skip the framing below and use the queue-draining cancel path instead.
                if (string.Equals(MonexRequest.transactionType, TransactionType.CANCEL, StringComparison.OrdinalIgnoreCase))
                {
                    await CancelActiveRequestAsync().ConfigureAwait(false);
                    return;
                }

                // The five payment types send the whole request object. Any other type, such as
                // STATUS or BARCODE, sends only {"type": ...}.
                string json = (
                    MonexRequest.transactionType == TransactionType.VOID
                    || MonexRequest.transactionType == TransactionType.PRE_AUTH
                    || MonexRequest.transactionType == TransactionType.INC_AUTH
                    || MonexRequest.transactionType == TransactionType.COMPLETE
                    || MonexRequest.transactionType == TransactionType.SALE) ? JsonConvert.SerializeObject(MonexRequest) : JsonConvert.SerializeObject(new
                    {
                        type = MonexRequest.transactionType
                    });
                string ConvertedRequest = BuildMonexFrame(json);
                LogMonexResponse(ConvertedRequest + " \"code\":\"9\"");

                if (IsUsbConnection)
                {
                    if (_SerialPort == null || !_SerialPort.IsOpen)
                    {
                        LogWire("EXIT", "USB port is not open. Unsent payload: " + ConvertedRequest);
                        SendError("USB Request Error", "USB port is not open", "Cannot send request");
                        ErrorAction?.Invoke("USB port is not connected");
                        return;
                    }

                    LogWire("TX", ConvertedRequest);
                    _SerialPort.Write(ConvertedRequest);
                }
                else if (IsTcpConnection)
                {
                    Console.WriteLine($"[MonexConnection][TCP] Sending request to {TcpIpAddress}:{TcpPort} -> {ConvertedRequest}");
                    System.Threading.CancellationTokenSource TokenSource = new System.Threading.CancellationTokenSource();
                    System.Threading.CancellationToken Token = TokenSource.Token;
                    string response = await MonexTCP.EnqueueRequest(ConvertedRequest, Token);
                    Console.WriteLine("[MonexConnection][TCP] Raw response <- " + (response ?? "<null>"));

                    if (Token.IsCancellationRequested)
                    {
                        SendError("TCP Connection Response", "Response is Null or Empty", "Connection Severed to TCP, code: 9");
                        ErrorAction?.Invoke("No Response from Payment Machine");
                    }

                    if (string.IsNullOrEmpty(response))
                    {
                        SendError("TCP Connection Response", "Response is Null or Empty", "Customer Error, code: 9");
                        ErrorAction?.Invoke("No Response from Payment Machine");
                        return;
                    }

                    HandleMonexResponse(response);
                }
            }
            catch (Exception ex)
            {
                string endpoint = IsTcpConnection ? $"{TcpIpAddress}:{TcpPort}" : "USB";
                SendError("Monex Request Failure", "Unable to send request to endpoint " + endpoint, ex.ToString());
                ErrorAction?.Invoke("Unable to connect to payment machine");
            }
        }

        /// <summary>
        /// Raised by the serial port on line errors; the event details are written to the wire log
        /// and reported as a program error.
        /// </summary>
        void SerialErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            LogWire("RX", e.ToString());
            ProgramError Error = new ProgramError()
            {
                terminal_type = _Terminal.terminal_type,
                reported_at = System.DateTime.Now.ToString(),
                terminal_name = _Terminal.name,
                viewmodel = nameof(MonexConnection),
                action = "Monex Error Received",
                stacktrace = e.ToString()
            };
            Error.TerminalCreate(_CloudEndpoint, _Terminal);
        }

        /// <summary>
        /// Posts a ProgramError for this terminal; body and error are joined on separate lines in
        /// the stacktrace field.
        /// </summary>
        private void SendError(string action, string body, string error)
        {
            ProgramError Error = new ProgramError()
            {
                terminal_type = _Terminal.terminal_type,
                reported_at = System.DateTime.Now.ToString(),
                terminal_name = _Terminal.name,
                viewmodel = nameof(MonexConnection),
                action = action,
                stacktrace = body + Environment.NewLine + error
            };
            Error.TerminalCreate(_CloudEndpoint, _Terminal);
        }

        /// <summary>
        /// Every string passed in is written to the console. Strings whose text contains
        /// "code":"1…, "code":"9…, "code":"4… or "code":"2006… are also saved as raw receipts. The
        /// match is on a prefix, so 1000 and 1002 are both saved, while 2101 is not.
        /// </summary>
        void LogMonexResponse(string response)
        {
            Console.WriteLine(response);
            try
            {
                if (string.IsNullOrEmpty(response)) return;
                if (response.Contains("\"code\":\"1") || response.Contains("\"code\":\"9") || response.Contains("\"code\":\"4") || response.Contains("\"code\":\"2006"))
                {
                    RawReceipt RawReceipt = new RawReceipt()
                    {
                        purchase = CurrentPurchase.id,
                        date_time = System.DateTime.Now.ToString(),
                        receipt_data = response.ToString()
                    };
                    // The receipt is stored against CurrentPurchase, so replies that arrive before
                    // any purchase is sent are stored with the default purchase's id.
                    WelsaTro.Api.RawReceiptAPI.PublicCreate(_CloudEndpoint, RawReceipt, _Terminal.day_pass);
                }
            }
            catch (Exception E)
            {
                ProgramError Error = new ProgramError()
                {
                    terminal_type = _Terminal.terminal_type,
                    reported_at = System.DateTime.Now.ToString(),
                    terminal_name = _Terminal.name,
                    viewmodel = nameof(MonexConnection),
                    action = "Error Saving Raw Receipt",
                    stacktrace = response.ToString() + Environment.NewLine + E.ToString()
                };
                Error.TerminalCreate(_CloudEndpoint, _Terminal);
            }
        }

        /// <summary>
        /// Writes one line per event, such as "[name] [USB COM3] [purchase:id] [RX] len=42 {...}";
        /// null and empty payloads are marked so they can be told apart.
        /// </summary>
        private void LogWire(string direction, string payload)
        {
            string terminalName = _Terminal.name ?? "unknown-terminal";
            string endpoint = IsTcpConnection ? $"TCP {TcpIpAddress}:{TcpPort}" : "USB " + USBPort;
            string purchaseId = CurrentPurchase.id.ToString() ?? "null";
            if (payload == null)
            {
                FileLog.Log($"[{terminalName}] [{endpoint}] [purchase:{purchaseId}] [{direction}] <null>");
            }
            else if (payload.Length == 0)
            {
                FileLog.Log($"[{terminalName}] [{endpoint}] [purchase:{purchaseId}] [{direction}] <empty>");
            }
            else
            {
                FileLog.Log($"[{terminalName}] [{endpoint}] [purchase:{purchaseId}] [{direction}] len={payload.Length} {payload}");
            }
        }

        void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadExisting returns whatever has arrived so far, which may be part of an object or
            // several objects at once.
            string chunk = _SerialPort.ReadExisting();
            LogWire("RX", chunk);
            LogMonexResponse(chunk);

            // The port raises DataReceived on a secondary thread; the lock keeps appends and
            // extraction from interleaving on the shared buffer.
            lock (_serialLock)
            {
                _serialBuffer.Append(chunk);
                // Only complete objects are handled; a partial object stays in _serialBuffer for
                // the next event.
                foreach (string objectJson in ExtractJsonObjects(_serialBuffer))
                {
                    HandleMonexJson(objectJson);
                }
            }
        }

        /// <summary>
        /// Used for TCP replies, which arrive whole, so a new buffer is used each time and any
        /// trailing partial text is dropped.
        /// </summary>
        private void HandleMonexResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return;
            }

            LogMonexResponse(response);
            StringBuilder buffer = new StringBuilder();
            buffer.Append(response);
            foreach (string objectJson in ExtractJsonObjects(buffer))
            {
                HandleMonexJson(objectJson);
            }
        }

        /// <summary>
        /// Code 1000 with an object payload is a payment result, and 2101 with a string payload is
        /// a barcode. Codes 2002, 2004 and 2000 mark the device as alive, and 2002 also raises
        /// StatusAction. Code 1002 raises CancelAction, and other codes are ignored.
        /// </summary>
        private void HandleMonexJson(string response)
        {
            try
            {
                PaymentResponse PaymentResponse = JsonConvert.DeserializeObject<PaymentResponse>(response);
                if (PaymentResponse.code == "1000")
                {
                    if (PaymentResponse.data.Type is JTokenType.Object)
                    {
                        PaymentData PaymentData = PaymentResponse.data.ToObject<PaymentData>();
                        // A declined or failed payment passes the device's status text to
                        // ErrorAction and raises no payment callback.
                        if (!PaymentData.isSuccessful)
                        {
                            ErrorAction?.Invoke(PaymentData.status);
                            return;
                        }

                        // Transaction types are compared case-insensitively; a type matching none
                        // of these branches is ignored.
                        if (PaymentData.transactionType.ToLower() == TransactionType.COMPLETE.ToLower())
                        {
                            // TryParse leaves 0 when the text is not an integer: "1250" gives
                            // 1250, while "12.50" or null gives 0.
                            int.TryParse(PaymentData.approvedAmount, out int ApprovedAmount);
                            CompleteAuthAction?.Invoke(ApprovedAmount);
                        }
                        else if (PaymentData.transactionType.ToLower() == TransactionType.PRE_AUTH.ToLower())
                        {
                            int.TryParse(PaymentData.approvedAmount, out int ApprovedAmount);
                            PreAuthAction?.Invoke(ApprovedAmount, PaymentData.cardType, PaymentData.paymentId, PaymentData.receiptData);
                        }
                        else if (PaymentData.transactionType.ToLower() == TransactionType.INC_AUTH_RESPONSE.ToLower())
                        {
                            int.TryParse(PaymentData.approvedAmount, out int ApprovedAmount);
                            PreAuthAction?.Invoke(ApprovedAmount, PaymentData.cardType, PaymentData.paymentId, PaymentData.receiptData);
                        }
                        else if (PaymentData.transactionType.ToLower() == TransactionType.SALE.ToLower())
                        {
                            int.TryParse(PaymentData.approvedAmount, out int ApprovedAmount);
                            SaleAction?.Invoke(ApprovedAmount, PaymentData.cardType, PaymentData.paymentId, PaymentData.receiptData);
                        }
                    }
                    else
                    {
                        SendError("Payment Response error", response.ToString(), "");
                    }
                }
                else if (PaymentResponse.code == "2101")
                {
                    if (PaymentResponse.data.Type is JTokenType.String)
                    {
                        BarcodeAction?.Invoke(PaymentResponse.data.ToString());
                    }
                    else
                    {
                        SendError("Barcode error", response.ToString(), "");
                    }
                }
                else if (PaymentResponse.code == "2002")
                {
                    HandleAlive();
                    StatusAction?.Invoke();
                }
                else if (PaymentResponse.code == "2004" || PaymentResponse.code == "2000")
                {
                    HandleAlive();
                }
                else if (PaymentResponse.code == "1002")
                {
                    CancelAction?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON, a missing data token or a null transactionType lands here, and
                // the raw text is reported.
                SendError("Monex Error", response.ToString(), ex.ToString());
            }
        }

        /// <summary>
        /// Scans the buffer, tracking brace depth, and returns each top-level {...} it closes.
        /// Braces inside quoted strings do not count, and escaped quotes do not end a string.
        /// </summary>
        private IEnumerable<string> ExtractJsonObjects(StringBuilder buffer)
        {
            List<string> results = new List<string>();
            int depth = 0;
            int start = -1;
            int lastProcessed = -1;
            bool inString = false;
            bool escape = false;

            for (int i = 0; i < buffer.Length; i++)
            {
                char ch = buffer[i];

                if (inString)
                {
                    // The character after a backslash is skipped, so \" inside a string does not
                    // close it.
                    if (escape)
                    {
                        escape = false;
                        continue;
                    }
                    if (ch == '\\')
                    {
                        escape = true;
                        continue;
                    }
                    if (ch == '"')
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
                    // Only the outermost opening brace marks the start; nested braces just raise
                    // the depth.
                    if (depth == 0)
                    {
                        start = i;
                    }
                    depth++;
                    continue;
                }

                if (ch == '}')
                {
                    depth--;
                    if (depth == 0 && start >= 0)
                    {
                        int length = i - start + 1;
                        results.Add(buffer.ToString(start, length));
                        lastProcessed = i;
                        start = -1;
                    }
                }
            }

            // Everything up to the last closed object is removed, including framing text before
            // it. For example, STX{"a":"}"}ETX{"b": yields {"a":"}"} and leaves ETX{"b": for the
            // next scan.
            if (lastProcessed >= 0)
            {
                buffer.Remove(0, lastProcessed + 1);
            }

            return results;
        }

        /// <summary>
        /// The parser looks only for braces, so the markers around a JSON body never affect
        /// extraction.
        /// </summary>
        private static string BuildMonexFrame(string json)
        {
            return "STX" + json + "ETX";
        }
    }
}
