using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Types;

namespace WelsaTro.Tests
{
    /// <summary>Starts the back office stand-in with its sample data on a free loopback port.</summary>
    internal static class BackOffice
    {
        public static readonly Terminal Bay = new Terminal { id = 1, car_wash = 1, terminal_type = "C", name = "Bay 1", day_pass = "bay1-pass" };
        public static readonly Terminal Front = new Terminal { id = 2, car_wash = 1, terminal_type = "F", name = "Front Desk", day_pass = "front-pass" };
        public const string Token = "staff-token";

        public static BackOfficeServer Start()
        {
            BackOfficeServer server = new BackOfficeServer(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            // Port 0 lets the system pick a free port, so several servers can run at once; the
            // real URL is read from Address afterwards.
            server.Start("http://127.0.0.1:0");
            return server;
        }

        /// <summary>Client connections to the stand-in that are still open.</summary>
        public static int OpenConnections(BackOfficeServer office)
        {
            int port = new Uri(office.Address).Port;
            // Counts established TCP connections on the whole machine whose remote port is the
            // server's, which are the client ends of connections to it.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.State == TcpState.Established && c.RemoteEndPoint.Port == port);
        }
    }
}
