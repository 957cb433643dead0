// Stand-ins for the site's devices: relay boards (Modbus TCP, port 502) and the Monex card
// terminal (TCP, or a serial port path for the USB mode). No card or barcode is ever presented here.
// Usage: dotnet run --project stubs/Devices -- [--boards 127.0.0.2,127.0.0.3] [--terminal 127.0.0.1:5000] [--serial PATH]
using System;
using System.Collections.Generic;
using System.Threading;

namespace WelsaTro.Stubs.Devices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string> { ["--boards"] = "127.0.0.2", ["--terminal"] = "127.0.0.1:5000" };
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i]] = args[i + 1];

            List<IDisposable> devices = new List<IDisposable>();
            foreach (string address in settings["--boards"].Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                devices.Add(new RelayBoard(address.Trim()));
                Console.WriteLine("Relay board listening on " + address.Trim() + ":502");
            }
            string[] terminal = settings["--terminal"].Split(':');
            devices.Add(new CardTerminal(terminal[0], int.Parse(terminal[1])));
            Console.WriteLine("Card terminal listening on " + settings["--terminal"]);
            if (settings.TryGetValue("--serial", out string serial))
            {
                devices.Add(new CardTerminal(serial));
                Console.WriteLine("Card terminal on serial port " + serial);
            }

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            devices.ForEach(d => d.Dispose());
        }
    }
}
