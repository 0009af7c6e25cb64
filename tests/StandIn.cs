using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ReaderDevice;
using Xunit;

// The libraries keep their links in static fields, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the reader stand-in for a test, on a free loopback port or a socat pty pair.</summary>
    static class StandIn
    {
        public const string Host = "127.0.0.1";

        public static Device Tcp(string frames, string tags, params string[] options)
        {
            return Device.Start(new[] { "--frames", frames, "--tcp", "0", "--tags", tags }.Concat(options).ToArray());
        }

        public static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>A socat pty pair with the stand-in on one end; the library opens ClientPath.</summary>
    sealed class PtyPair : IDisposable
    {
        readonly Process socat;
        public readonly string ClientPath;

        public PtyPair(string frames, string tags)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            ClientPath = Path.Combine(dir, "client");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/device pty,raw,echo=0,link={ClientPath}");
            Assert.True(StandIn.WaitFor(() => File.Exists(ClientPath) && File.Exists(dir + "/device")), "socat made no pty pair");
            Device.Start("--frames", frames, "--serial", dir + "/device", "--tags", tags);
        }

        public void Dispose()
        {
            socat.Kill();
        }
    }
}
