// Stand-in for the Monex card terminal: reads requests framed STX{json}ETX and answers in JSON, over
// TCP (one request per connection, closed after the reply) or over a serial port (kept open).
// It is a card reader without a card: every payment is declined unless a card has been presented
// through PresentCard, and a barcode scan waits until PresentBarcode; only tests call those two.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelsaTro.Stubs.Devices
{
    public class CardTerminal : IDisposable
    {
        /// <summary>Request types that are payments, and their names in the reply.</summary>
        private static readonly Dictionary<string, string> Payments = new Dictionary<string, string>
        {
            { "Sale", "sale" }, { "Auth", "auth" }, { "IncAuth", "incremental_auth" }, { "Completion", "completion" }, { "Void", "void" },
        };

        private readonly TcpListener Listener;
        private readonly SerialPort Serial;
        private readonly object Sync = new object();
        private readonly Queue<string> Barcodes = new Queue<string>();
        private TaskCompletionSource<string> BarcodeWaiter;
        private string PresentedCard;

        /// <summary>Every request received, as its JSON.</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>Serves over TCP on the address and port.</summary>
        public CardTerminal(string address, int port)
        {
            Listener = new TcpListener(IPAddress.Parse(address), port);
            Listener.Start();
            _ = AcceptLoop();
        }

        /// <summary>The TCP port served (the one taken when 0 was asked for).</summary>
        public int Port => ((IPEndPoint)Listener.LocalEndpoint).Port;

        /// <summary>Serves over the serial port at the path (the USB mode).</summary>
        public CardTerminal(string serialPath)
        {
            Serial = new SerialPort(serialPath, 19200, Parity.Even, 8, StopBits.One);
            Serial.Open();
            _ = Serve(Serial.BaseStream, false);
        }

        /// <summary>A card held to the reader: the next payment uses it.</summary>
        public void PresentCard(string cardType = "VISA")
        {
            lock (Sync) PresentedCard = cardType;
        }

        /// <summary>A barcode held to the scanner: the waiting (or next) scan reads it.</summary>
        public void PresentBarcode(string barcode)
        {
            lock (Sync)
            {
                if (BarcodeWaiter != null && BarcodeWaiter.TrySetResult(barcode)) BarcodeWaiter = null;
                else Barcodes.Enqueue(barcode);
            }
        }

        public void Dispose()
        {
            Listener?.Stop();
            Serial?.Close();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await Listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(async () =>
                {
                    using (client) await Serve(client.GetStream(), true);
                });
            }
        }

        private async Task Serve(Stream stream, bool closeAfterReply)
        {
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[4096];
            Task<string> pending = null;
            async Task<string> ReadFrame()
            {
                while (true)
                {
                    string all = text.ToString();
                    int start = all.IndexOf("STX", StringComparison.Ordinal);
                    int end = start < 0 ? -1 : all.IndexOf("ETX", start + 3, StringComparison.Ordinal);
                    if (end >= 0)
                    {
                        text.Remove(0, end + 3);
                        return all.Substring(start + 3, end - start - 3);
                    }
                    int read;
                    try { read = await stream.ReadAsync(buffer, 0, buffer.Length); }
                    catch (Exception) { return null; }
                    if (read == 0) return null;
                    text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                }
            }

            while (true)
            {
                string frame = await (pending ?? ReadFrame());
                pending = null;
                if (frame == null) return;
                lock (Sync) Requests.Add(frame);
                JObject request = JObject.Parse(frame);
                string type = (string)(request["transactionType"] ?? request["type"]);
                JObject reply;
                if (type == "ScanBarcode")
                {
                    Task<string> barcode = WaitForBarcode();
                    pending = ReadFrame();
                    if (await Task.WhenAny(barcode, pending) == barcode)
                        reply = new JObject { ["code"] = "2101", ["description"] = "Barcode", ["data"] = barcode.Result };
                    else
                    {
                        lock (Sync) if (BarcodeWaiter?.Task == barcode) BarcodeWaiter = null;
                        if (pending.Result == null) return;
                        lock (Sync) Requests.Add(pending.Result);
                        pending = null;
                        reply = new JObject { ["code"] = "1002", ["description"] = "Cancelled" };
                    }
                }
                else
                    reply = Answer(type, request);

                byte[] bytes = Encoding.ASCII.GetBytes(reply.ToString(Formatting.None) + "\n");
                try
                {
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    await stream.FlushAsync();
                }
                catch (Exception) { return; }
                if (closeAfterReply) return;
            }
        }

        private Task<string> WaitForBarcode()
        {
            lock (Sync)
            {
                if (Barcodes.Count > 0) return Task.FromResult(Barcodes.Dequeue());
                BarcodeWaiter = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                return BarcodeWaiter.Task;
            }
        }

        private JObject Answer(string type, JObject request)
        {
            if (type == "Status") return new JObject { ["code"] = "2002", ["description"] = "Status", ["data"] = new JObject { ["status"] = "Ready" } };
            if (type == "ClearScreen" || type == "ShowScreen") return new JObject { ["code"] = "2000", ["description"] = "Screen updated" };
            if (type == "Cancel") return new JObject { ["code"] = "1002", ["description"] = "Cancelled" };
            if (type == null || !Payments.ContainsKey(type)) return new JObject { ["code"] = "4000", ["description"] = "Unknown request" };

            string card;
            lock (Sync)
            {
                card = PresentedCard;
                PresentedCard = null;
            }
            string amount = ((long?)request["transactionAmount"] ?? 0).ToString();
            JObject data = new JObject
            {
                ["isSuccessful"] = card != null,
                ["status"] = card != null ? "APPROVAL" : "Can't read card. Try again",
                ["statusCode"] = card != null ? "000" : "051",
                ["transactionType"] = Payments[type],
                ["approvedAmount"] = card != null ? amount : "0",
                ["paymentId"] = (string)request["paymentId"] ?? Guid.NewGuid().ToString("N").Substring(0, 24),
                ["cardType"] = card,
                ["receiptData"] = card != null ? card + "\nAMOUNT " + amount + "\nAPPROVED" : "",
            };
            return new JObject { ["code"] = "1000", ["description"] = "Transaction result", ["data"] = data };
        }
    }
}
