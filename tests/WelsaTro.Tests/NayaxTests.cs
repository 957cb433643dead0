/*
 * Runs NayaxConnection, the gateway client, against a peer that the test itself plays: a
 * TcpListener or the far end of a serial port pair. Text that the connection receives and errors
 * it meets come out as events. The tests feed these events into BlockingCollections and read them
 * with Next, which waits up to 10 seconds. The connection can be connected, dropped by the peer
 * and connected again, and once disposed it rejects any further send.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WelsaTro.Nayax;
using Xunit;

namespace WelsaTro.Tests
{
    // Job 25: the Nayax gateway over TCP (the test is the peer) and over USB serial (a port pair).
    public class NayaxTests
    {
        private static string Next(BlockingCollection<string> events)
        {
            Assert.True(events.TryTake(out string item, TimeSpan.FromSeconds(10)), "no event within 10 s");
            return item;
        }

        [Fact]
        public async Task TcpGatewaySendsReceivesAndReportsTheClose()
        {
            // The peer listens on a free port, and the connection is pointed at that port.
            TcpListener peer = new TcpListener(IPAddress.Parse("127.0.0.6"), 0);
            peer.Start();
            var responses = new BlockingCollection<string>();
            var errors = new BlockingCollection<string>();
            // The connection type " tcp " is accepted in lower case with spaces around it.
            NayaxConnection nayax = new NayaxConnection(" tcp ", "127.0.0.6", ((IPEndPoint)peer.LocalEndpoint).Port, null);
            nayax.ResponseReceived += responses.Add;
            nayax.ErrorReceived += errors.Add;
            await nayax.ConnectAsync();
            Assert.True(nayax.IsConnected);

            using (TcpClient gateway = await peer.AcceptTcpClientAsync())
            {
                NetworkStream stream = gateway.GetStream();
                await nayax.SendAsync("PING");
                byte[] buffer = new byte[4];
                stream.ReadExactly(buffer, 0, 4);
                Assert.Equal("PING", Encoding.UTF8.GetString(buffer));
                stream.Write(Encoding.UTF8.GetBytes("PONG"));
                Assert.Equal("PONG", Next(responses));
            }
            // The peer closing its socket raises this error and clears IsConnected. The same
            // object can then connect again, as the lines below show.
            Assert.Equal("TCP connection closed by remote host.", Next(errors));
            Assert.False(nayax.IsConnected);
            await nayax.ConnectAsync();
            using (TcpClient gateway = await peer.AcceptTcpClientAsync())
            {
                await nayax.SendAsync("PING");
                byte[] buffer = new byte[4];
                gateway.GetStream().ReadExactly(buffer, 0, 4);
                Assert.Equal("PING", Encoding.UTF8.GetString(buffer));
            }
            nayax.Disconnect();
            Assert.False(nayax.IsConnected);
            nayax.Dispose();
            await Assert.ThrowsAsync<ObjectDisposedException>(() => nayax.SendAsync("late"));
            peer.Stop();

            // The constructor checks its input: TCP needs a non-blank address, USB needs a
            // non-empty port name, and any other type is refused.
            Assert.Throws<ArgumentException>(() => new NayaxConnection("TCP", " ", 1, null));
            Assert.Throws<ArgumentException>(() => new NayaxConnection("USB", null, 0, ""));
            Assert.Throws<ArgumentException>(() => new NayaxConnection("BT", "127.0.0.1", 1, "x"));
        }

        [Fact]
        public async Task UsbGatewayRaisesOneResponseALine()
        {
            using PortPair ports = new PortPair();
            var responses = new BlockingCollection<string>();
            using NayaxConnection nayax = new NayaxConnection("USB", null, 0, ports.A);
            nayax.ResponseReceived += responses.Add;
            await nayax.ConnectAsync();
            Assert.True(nayax.IsConnected);
            using (SerialPort gateway = new SerialPort(ports.B, 115200))
            {
                gateway.Open();
                gateway.ReadTimeout = 10000;
                await nayax.SendAsync("STATUS\n");
                Assert.Equal("STATUS", gateway.ReadLine());
                gateway.Write("APPROVED 500\r\n\nDONE");
                Assert.Equal("APPROVED 500", Next(responses));
                gateway.Write("\n");
                Assert.Equal("DONE", Next(responses));
            }
            nayax.Disconnect();
            Assert.False(nayax.IsConnected);
        }
    }
}
