/*
 * Reads and writes the files the app keeps on disk: the settings, service, car wash and terminal
 * files, error reports, loaded images, and the size-rolled wire log. The cached data files are
 * stored as hex text of UTF-16 JSON, which Decode turns back into readable JSON. When a data file
 * is missing or won't decode or parse, each reader gives its own fallback instead of throwing: an
 * empty array, null, or default settings with an error logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WelsaTro.FileApi;
using WelsaTro.Stores;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Job 18: the cached data files in the app folder; job 19: the wire log.
    public class LocalFileTests
    {
        private static string Decode(string path)
        {
            // Reverses the storage format: the file text is hex, and the hex bytes are UTF-16
            // text.
            return Encoding.Unicode.GetString(Convert.FromHexString(File.ReadAllText(path)));
        }

        [Fact]
        public void DataFilesStartEmptyOnAFreshMachineAndGiveBackWhatWasSaved()
        {
            string folder = GenericFile.GetAppFolder();
            // The whole app folder is deleted first so that every reader starts from missing
            // files.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            SettingsStore fresh = FrontSettingsFile.GetSettings();
            Assert.False(fresh.Init);
            fresh.Init = true;
            fresh.CloudEndpoint = "http://127.0.0.1:8000";
            FrontSettingsFile.SaveSettings(fresh);
            Assert.Equal("http://127.0.0.1:8000", FrontSettingsFile.GetSettings().CloudEndpoint);
            Assert.Contains("\"CloudEndpoint\":\"http://127.0.0.1:8000\"", Decode(Path.Combine(folder, "front_settings.dat")));

            Assert.False(BaySettingsFile.GetSettings().Init);
            BaySettingsFile.SaveSettings(new SettingsStore { Init = true, token = "abc" });
            Assert.Equal("abc", BaySettingsFile.GetSettings().token);

            Assert.Empty(ServicesFile.GetServicesFile(null));
            ServicesFile.SaveServicesFile(new[] { new ServiceCategory { id = 4, name = "Wash", Services = new[] { new Service { id = 9, name = "Rinse", button_color = "#112233" } } } });
            ServiceCategory saved = Assert.Single(ServicesFile.GetServicesFile(null));
            Assert.Equal("Rinse", saved.Services[0].name);
            Assert.Contains("\"name\":\"Wash\"", Decode(Path.Combine(folder, ServicesFile.SERVICE_FILENAME)));

            Assert.Null(CarWashFile.GetCarWashFile(null));
            CarWashFile.SaveCarWashFile(new CarWash { id = 1, name = "North" });
            // The car wash and terminal readers return a nullable struct: null when no file
            // exists, and a value once one is saved.
            Assert.Equal("North", CarWashFile.GetCarWashFile(null).Value.name);

            Assert.Null(TerminalFile.GetTerminalFile(null));
            TerminalFile.SaveTerminalFile(new Terminal { id = 2, day_pass = "pass" });
            Assert.Equal("pass", TerminalFile.GetTerminalFile(null).Value.day_pass);

            // Files that don't decode or parse give the documented fallbacks.
            File.WriteAllText(Path.Combine(folder, ServicesFile.SERVICE_FILENAME), HexadecimalEncoding.ToHexString("not json"));
            string logged = null;
            // After a parse failure the reader logs "Recreating File", and the next read, without
            // a callback, is again empty.
            Assert.Empty(ServicesFile.GetServicesFile((error, message) => logged = message));
            Assert.Contains("Recreating File", logged);
            Assert.Empty(ServicesFile.GetServicesFile(null));

            File.WriteAllText(Path.Combine(folder, "bay_settings.dat"), HexadecimalEncoding.ToHexString("{broken"));
            SettingsStore fallback = BaySettingsFile.GetSettings();
            Assert.False(fallback.Init);
            // Broken settings give default settings with Init false and one entry in ErrorLog.
            Assert.Single(fallback.ErrorLog);

            // "zz" is not valid hex, so the terminal file fails at the decode step, and the reader
            // returns null and logs.
            File.WriteAllText(Path.Combine(folder, TerminalFile.TERMINAL_FILENAME), "zz");
            Assert.Null(TerminalFile.GetTerminalFile((error, message) => logged = message));
            Assert.Contains("Terminal File", logged);
        }

        [Fact]
        public void ErrorReportsAndImagesAreWrittenAndRead()
        {
            ErrorReportFile.SaveErrorFile(new ProgramError { action = "Coil Write", terminal_name = "Bay 1" }, "Bay1");
            // The error report is written as plain JSON in the error folder, in a file whose name
            // starts with the given prefix.
            string report = Directory.GetFiles(ErrorReportFile.GetErrorFolder(), "Bay1*").Single();
            Assert.Equal("Coil Write", Newtonsoft.Json.JsonConvert.DeserializeObject<ProgramError>(File.ReadAllText(report)).action);

            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 1, 2 });
            Image loaded = ImageFile.LoadFile(image);
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2 }, loaded.Bytes);
            Assert.Equal(6, loaded.ByteLength);
            Assert.Equal(".png", loaded.FileType);
            Assert.Equal(Path.GetFileName(image), loaded.FileName);
        }

        [Fact]
        public void WireLogRollsBySizeAndKeepsTheNewestFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "welsatro-log-" + Guid.NewGuid().ToString("N"));
            // With these arguments every line of about 67 characters starts a new file. The three
            // lines go to -000, -001 and -002, and only the newest two are kept, so -000 is
            // deleted.
            using (var logger = new RollingFileLogger(dir, "wire", 20, 1, 150, 2))
            {
                for (int i = 1; i <= 3; i++)
                {
                    logger.Log("line " + i + " " + new string('x', 60));
                    Thread.Sleep(150);
                }
            }
            string day = DateTime.Now.ToString("yyyyMMdd");
            Assert.False(File.Exists(Path.Combine(dir, "wire-" + day + "-000.log")));
            Assert.Contains("line 2 ", File.ReadAllText(Path.Combine(dir, "wire-" + day + "-001.log")));
            Assert.Contains("line 3 ", File.ReadAllText(Path.Combine(dir, "wire-" + day + "-002.log")));
            Assert.Equal(2, Directory.GetFiles(dir).Length);

            // A line already taken into a batch that is not due yet is still written on Dispose.
            string held = Path.Combine(Path.GetTempPath(), "welsatro-log-" + Guid.NewGuid().ToString("N"));
            // The single line is still in a batch when Dispose runs, so it is only on disk because
            // Dispose flushes it.
            using (var logger = new RollingFileLogger(held, "wire", 10000))
            {
                logger.Log("held in a batch");
                Thread.Sleep(300);
            }
            Assert.Contains("held in a batch", File.ReadAllText(Directory.GetFiles(held).Single()));
        }
    }
}
