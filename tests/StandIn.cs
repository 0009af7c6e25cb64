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

        /// <summary>A loopback port that answers each request with 0A FF 02 00 and a wrong checksum.</summary>
        public static int BadChecksumPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using Socket link = listener.AcceptSocket();
                try
                {
                    while (link.Receive(new byte[64]) > 0)
                    {
                        link.Send(new byte[] { 0x0A, 0xFF, 0x02, 0x00, 0x00 });
                    }
                }
                catch (SocketException)
                {
                    // The library closed the link.
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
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
