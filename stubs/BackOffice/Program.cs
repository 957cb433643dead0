// Stand-in for the back office server: serves the REST routes the client in src/Api calls, from
// the sample data in seed.json. Usage: dotnet run --project stubs/BackOffice [prefix] [seed file]
using System;
using System.IO;

namespace WelsaTro.Stubs.BackOffice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8000/";
            string seed = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
            using (BackOfficeServer server = new BackOfficeServer(seed))
            {
                server.Start(prefix);
                Console.WriteLine("Back office stand-in listening on " + server.Address + "/ (Ctrl+C stops it)");
                server.WaitForShutdown();
            }
        }
    }
}
