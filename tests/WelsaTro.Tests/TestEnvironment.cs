using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelsaTro.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Points the app folder (ApplicationData) and the wire log folder (LocalApplicationData)
        /// at a fresh temporary folder for the whole test run.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string root = Path.Combine(Path.GetTempPath(), "welsatro-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
        }
    }
}
