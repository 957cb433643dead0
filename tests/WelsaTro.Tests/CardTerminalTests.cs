/*
 * Runs the card terminal client, MonexConnection, against a simulated CardTerminal over loopback
 * TCP and over a serial port pair. Each request is sent without blocking, and its outcome comes
 * back through a callback property such as SaleAction or ErrorAction. Each test sets a
 * TaskCompletionSource inside the callback and blocks on it through Wait. A presented card or
 * barcode applies only to the request that follows it, so the tests present one before each
 * payment. Along the way the client posts raw receipts to the back office server and writes a wire
 * log, and the first test checks both of these after its requests have run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WelsaTro.Commands;
using WelsaTro.Monex;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Stubs.Devices;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Jobs 23, 24 and 26: the Monex card terminal over TCP and USB serial, through MonexConnection.
    public class CardTerminalTests
    {
        /// <summary>
        /// Blocks for up to 10 seconds on a callback signal and fails with a clear message if
        /// nothing comes, so a lost reply cannot hang the run.
        /// </summary>
        private static T Wait<T>(TaskCompletionSource<T> signal)
        {
            Assert.True(signal.Task.Wait(TimeSpan.FromSeconds(10)), "no callback within 10 s");
            return signal.Task.Result;
        }

        [Fact]
        public void PaymentsStatusBarcodesAndCancelOverTcp()
        {
            using BackOfficeServer office = BackOffice.Start();
            using CardTerminal terminal = new CardTerminal("127.0.0.1", 0);
            MonexConnection monex = new MonexConnection(BackOffice.Bay, office.Address, "tcp", "127.0.0.1", terminal.Port, null);
            Purchase purchase = new Purchase { id = 41 };

            var error = new TaskCompletionSource<string>();
            monex.ErrorAction = status => error.TrySetResult(status);
            monex.SendPurchaseRequest(new Transaction(1500, 75, TransactionType.SALE), purchase);
            // No card has been presented yet, so the first sale fails and ErrorAction gets the
            // terminal's read-failure text.
            Assert.Equal("Can't read card. Try again", Wait(error));

            int closedPort;
            // The terminal is created only to get a free port and is disposed at once, so nothing
            // listens on closedPort and the connection reports no response.
            using (CardTerminal gone = new CardTerminal("127.0.0.1", 0)) closedPort = gone.Port;
            var unreachable = new TaskCompletionSource<string>();
            MonexConnection nobody = new MonexConnection(BackOffice.Bay, office.Address, "tcp", "127.0.0.1", closedPort, null) { ErrorAction = status => unreachable.TrySetResult(status) };
            nobody.SendPurchaseRequest(new Transaction(900, 45, TransactionType.SALE), purchase);
            Assert.Equal("No Response from Payment Machine", Wait(unreachable));

            var sale = new TaskCompletionSource<(int, string, string, string)>();
            monex.SaleAction = (amount, card, payment, receipt) => sale.TrySetResult((amount, card, payment, receipt));
            terminal.PresentCard("VISA");
            monex.SendPurchaseRequest(new Transaction(1500, 75, TransactionType.SALE), purchase);
            (int sold, string cardType, string paymentId, string receiptData) = Wait(sale);
            Assert.Equal((1500, "VISA"), (sold, cardType));
            Assert.False(string.IsNullOrEmpty(paymentId));
            Assert.Contains("APPROVED", receiptData);

            var auth = new TaskCompletionSource<(int, string)>();
            monex.PreAuthAction = (amount, card, payment, receipt) => auth.TrySetResult((amount, payment));
            terminal.PresentCard("MASTERCARD");
            // A transaction built without a type is answered through PreAuthAction, which makes it
            // a pre-authorisation.
            monex.SendPurchaseRequest(new Transaction(2000, 100), purchase);
            (int authorised, string authId) = Wait(auth);
            Assert.Equal(2000, authorised);

            var incremented = new TaskCompletionSource<(int, string)>();
            monex.PreAuthAction = (amount, card, payment, receipt) => incremented.TrySetResult((amount, payment));
            terminal.PresentCard("MASTERCARD");
            // The increment passes the earlier payment id. The callback reports only the added
            // amount, 500, and the same id.
            monex.SendPurchaseRequest(new Transaction(500, 25, authId, TransactionType.INC_AUTH), purchase);
            Assert.Equal((500, authId), Wait(incremented));

            var completed = new TaskCompletionSource<int>();
            monex.CompleteAuthAction = amount => completed.TrySetResult(amount);
            terminal.PresentCard("MASTERCARD");
            monex.SendPurchaseRequest(new Transaction(1800, 90, authId, TransactionType.COMPLETE), purchase);
            Assert.Equal(1800, Wait(completed));
            // The completion request has to carry the pre-auth payment id, and the terminal's
            // request log shows it does.
            Assert.Contains(terminal.Requests, r => r.Contains("\"paymentId\":\"" + authId + "\"") && r.Contains("Completion"));
            monex.SendPurchaseRequest(new Transaction(1800, 90, authId, TransactionType.VOID), purchase);
            // Void has no callback, so the test polls the terminal's request log until the void
            // request for that payment shows up.
            TestEnvironment.WaitFor(() => terminal.Requests.Any(r => r.Contains("\"paymentId\":\"" + authId + "\"") && r.Contains("Void")));

            var status = new TaskCompletionSource<bool>();
            monex.StatusAction = () => status.TrySetResult(true);
            monex.SendRequest(new MonexRequest(TransactionType.STATUS));
            Assert.True(Wait(status));

            var barcode = new TaskCompletionSource<string>();
            monex.BarcodeAction = code => barcode.TrySetResult(code);
            monex.StartBarcode();
            // The barcode is presented after the scan has started, so the reply can only come from
            // the terminal's answer to that scan.
            terminal.PresentBarcode("WC1001");
            Assert.Equal("WC1001", Wait(barcode));

            var cancelled = new TaskCompletionSource<bool>();
            monex.CancelAction = () => cancelled.TrySetResult(true);
            monex.SendRequest(new MonexRequest(TransactionType.CANCEL));
            Assert.True(Wait(cancelled));

            // Receipts are posted to the back office later, so the test waits until six receipts
            // for purchase 41 carry code 1000. It then checks that the failed first sale was
            // stored as well, with code 9.
            TestEnvironment.WaitFor(() => office.Records("raw-receipt").Count(r => (int)r["purchase"] == 41 && ((string)r["receipt_data"]).Contains("\"code\":\"1000\"")) == 6);
            Assert.Contains(office.Records("raw-receipt"), r => ((string)r["receipt_data"]).Contains("\"transactionType\":\"Sale\"") && ((string)r["receipt_data"]).Contains("\"code\":\"9\""));
            string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pellarix", "WelsaTro", "Logs");
            // The wire log is written in batches, so the test polls until a received line shows up
            // with the connection's host and port and the purchase id.
            TestEnvironment.WaitFor(() => Directory.GetFiles(logs, "monex-wire-*.log").Any(f => ReadShared(f).Contains("TCP 127.0.0.1:" + terminal.Port + "] [purchase:41] [RX]")));

            // A request cancelled before any reply ends as cancelled, not as an empty reply.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // The listener accepts connections but never replies. The token cancels after 500 ms,
            // and the queued request must then end with its task cancelled.
            using (MonexTCP tcp = new MonexTCP("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port))
            using (CancellationTokenSource cancel = new CancellationTokenSource(500))
                Assert.True(tcp.EnqueueRequest("{}", cancel.Token).ContinueWith(t => t.IsCanceled).Result);
            silent.Stop();
        }

        /// <summary>
        /// FileShare.ReadWrite lets the test read a log file that the logger may still hold open
        /// for writing.
        /// </summary>
        private static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ScanAndCancelCommandsReachTheTerminal()
        {
            using BackOfficeServer office = BackOffice.Start();
            using CardTerminal terminal = new CardTerminal("127.0.0.1", 0);
            // The connection type is written "TCP" here and "tcp" in the test above, so both
            // spellings work.
            MonexConnection monex = new MonexConnection(BackOffice.Bay, office.Address, "TCP", "127.0.0.1", terminal.Port, null);
            var cancelled = new TaskCompletionSource<bool>();
            var barcode = new TaskCompletionSource<string>();
            monex.CancelAction = () => cancelled.TrySetResult(true);
            monex.BarcodeAction = code => barcode.TrySetResult(code);

            new ScanBarcodeCommand(monex).Execute(null);
            // The wait makes sure the scan has reached the terminal before the cancel is sent. The
            // count of exactly 2 then shows that the cancel added one request and nothing more.
            TestEnvironment.WaitFor(() => terminal.Requests.Count == 1);
            new CancelCommand(monex).Execute(null);
            Assert.True(Wait(cancelled));
            Assert.Equal(2, terminal.Requests.Count);

            // A new scan after a cancel still works, so cancelling does not leave the connection
            // stuck.
            new ScanBarcodeCommand(monex).Execute(null);
            terminal.PresentBarcode("R100");
            Assert.Equal("R100", Wait(barcode));
        }

        [Fact]
        public void UsbTerminalIsFoundAndTakesPaymentsOverTheSerialPort()
        {
            using BackOfficeServer office = BackOffice.Start();
            using PortPair ports = new PortPair();
            using CardTerminal terminal = new CardTerminal(ports.B);
            MonexConnection monex = new MonexConnection(BackOffice.Bay, office.Address, "USB", null, 0, ports.A);
            var found = new TaskCompletionSource<bool>();
            monex.PortConnectAction = connected => found.TrySetResult(connected);
            // Finding the port is reported through PortConnectAction and also sets PortFound.
            monex.CheckPortStatus();
            Assert.True(Wait(found));
            Assert.True(monex.PortFound);
            // Checking again finds the terminal again. .NET can't reopen a pseudo port that still
            // holds the settings it asks for, so its speed is changed first.
            Process.Start("stty", "-F " + ports.A + " 9600").WaitForExit();
            var foundAgain = new TaskCompletionSource<bool>();
            monex.PortConnectAction = connected => foundAgain.TrySetResult(connected);
            monex.CheckPortStatus();
            Assert.True(Wait(foundAgain));

            var sale = new TaskCompletionSource<int>();
            monex.SaleAction = (amount, card, payment, receipt) => sale.TrySetResult(amount);
            terminal.PresentCard();
            monex.SendPurchaseRequest(new Transaction(900, 45, TransactionType.SALE), new Purchase { id = 7 });
            Assert.Equal(900, Wait(sale));
            Assert.Contains(terminal.Requests, r => r.Contains("\"transactionAmount\":900"));

            // A port name that does not exist is reported as not found through the same callback,
            // and does not throw.
            MonexConnection missing = new MonexConnection(BackOffice.Bay, office.Address, "USB", null, 0, ports.A + "-missing");
            var notFound = new TaskCompletionSource<bool>();
            missing.PortConnectAction = connected => notFound.TrySetResult(connected);
            missing.CheckPortStatus();
            Assert.False(Wait(notFound));
            // Any connection type other than TCP or USB is refused when the connection is built.
            Assert.Throws<ArgumentException>(() => new MonexConnection(BackOffice.Bay, office.Address, "BT", null, 0, null));
        }
    }
}
