using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelsaTro.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Points the app folder (ApplicationData), the wire log folder (LocalApplicationData) and
        /// the temporary folder at a fresh folder for the whole test run, removed when it ends.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string root = Path.Combine(Path.GetTempPath(), "welsatro-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(root, true);
        }
    }
}
