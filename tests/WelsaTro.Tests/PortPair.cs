/*
 * Each instance starts socat to link two pseudo terminals, reachable through the symlinks A and B
 * in a fresh temporary folder, and kills that process on Dispose. Tests can open A and B as the
 * two ends of one serial line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WelsaTro.Tests
{
    /// <summary>Two joined pseudo serial ports, A and B, made by socat for as long as this lives.</summary>
    internal sealed class PortPair : IDisposable
    {
        private readonly Process Socat;
        public readonly string A;
        public readonly string B;

        public PortPair()
        {
            // The folder name contains a new GUID, so each pair gets its own A and B paths and two
            // pairs never share a link.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welsatro-ports-" + Guid.NewGuid().ToString("N"))).FullName;
            A = Path.Combine(dir, "A");
            B = Path.Combine(dir, "B");
            Socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B) { RedirectStandardError = true });
            // With "-d -d", socat writes diagnostics to the redirected stderr, so the output is
            // read and thrown away to keep the pipe from filling.
            Socat.ErrorDataReceived += (sender, e) => { };
            Socat.BeginErrorReadLine();
            // Polls up to 200 times at 25 ms, about 5 s, until both links exist. The constructor
            // then returns even if they never appeared.
            for (int i = 0; i < 200 && !(File.Exists(A) && File.Exists(B)); i++) Thread.Sleep(25);
        }

        public void Dispose()
        {
            Socat.Kill();
            Socat.WaitForExit();
        }
    }
}
