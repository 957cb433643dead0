// Short example: the library against the stand-ins in stubs/ (see the README).
// Usage: dotnet run --project example -- [back office address] [terminal id] [day pass]
using System;
using System.Linq;
using System.Threading;
using WelsaTro.Api;
using WelsaTro.CallModbus;
using WelsaTro.FileApi;
using WelsaTro.Stores;
using WelsaTro.Types;

namespace WelsaTro.Example
{
    public static class Program
    {
        /// <summary>
        /// Returns 1 when no back office address is stored and fewer than three arguments are
        /// given, or when the terminal check gives back id 0. Otherwise it runs the first service
        /// once, on and then off, and returns 0.
        /// </summary>
        public static int Main(string[] args)
        {
            SettingsStore settings = FrontSettingsFile.GetSettings();
            Console.WriteLine("Settings: back office " + settings.CloudEndpoint + ", terminal " + settings.Terminal.id);
            // An empty stored address marks a first run. The three arguments then fill the
            // settings and are saved, so later runs read them from the file and ignore any
            // arguments given.
            if (string.IsNullOrEmpty(settings.CloudEndpoint))
            {
                if (args.Length < 3)
                {
                    Console.WriteLine("Usage: dotnet run --project example -- <back office address> <terminal id> <day pass>");
                    Console.WriteLine("  e.g. dotnet run --project example -- http://127.0.0.1:8000 1 bay1-pass");
                    return 1;
                }
                settings.CloudEndpoint = args[0];
                // A terminal id that is not an integer makes int.Parse throw, so the run ends with
                // an exception rather than exit code 1.
                settings.Terminal = new Terminal { id = int.Parse(args[1]), day_pass = args[2] };
                FrontSettingsFile.SaveSettings(settings);
                Console.WriteLine("Saved to " + GenericFile.GetAppFolder());
            }
            string cloud_ep = settings.CloudEndpoint;

            Console.WriteLine("Back office reachable: " + NetCheck.Start(cloud_ep));
            Terminal terminal = TerminalAPI.TerminalCheck(cloud_ep, settings.Terminal);
            Console.WriteLine("Terminal: " + terminal.id + " " + terminal.name + " (" + TerminalType.GetDisplay(terminal.terminal_type) + ")");
            // An id of 0 from the check counts as a failed check, and nothing further is sent to
            // the relays.
            if (terminal.id == 0)
                return 1;

            // Reading the cache first also creates its file, which SaveServicesFile needs.
            Console.WriteLine("Cached menu: " + ServicesFile.GetServicesFile(null).Length + " categories");
            ServiceCategory[] menu = ServiceCategoryAPI.Get(cloud_ep, terminal.id);
            foreach (ServiceCategory category in menu)
                foreach (Service service in category.Services)
                    Console.WriteLine("  " + category.name + ": " + service.FullName + " " + service.price + " cents");
            ServicesFile.SaveServicesFile(menu);
            // Flattening keeps menu order, so this is the first service of the first category that
            // has any. First throws when no category holds a service.
            Service first = menu.SelectMany(category => category.Services).First();

            // The service timer writes one wash function per step: the first after 1250 ms, each
            // next one after the previous step's duration.
            int wait = 1250 + first.Wash_Functions.Sum(function => function.duration);
            ModbusService relays = new ModbusService(cloud_ep, terminal);
            relays.StartService(first);
            Thread.Sleep(wait);
            // The coils are read only after the full wait, so every step has had its turn to be
            // written.
            PrintCoils("on", first);
            relays.StopService(first);
            // The stop gets the same wait before the coils are read back under the "off" label.
            Thread.Sleep(wait);
            PrintCoils("off", first);
            return 0;
        }

        /// <summary>
        /// Reads one coil for each wash function of the service, straight from that function's
        /// network address, and prints it beside the step label, for example "on: &lt;name&gt;
        /// (&lt;address&gt; coil 3) = True".
        /// </summary>
        private static void PrintCoils(string step, Service service)
        {
            foreach (WashFunction function in service.Wash_Functions)
            {
                bool[] coils = Coils.ReadCoils(function.network_address, (byte)function.slave_id, (ushort)function.coil_number, 1);
                Console.WriteLine("  " + step + ": " + function.name + " (" + function.network_address + " coil " + function.coil_number + ") = " + string.Join(",", coils));
            }
        }
    }
}
