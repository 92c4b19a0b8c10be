/*
 * Starts AppServer.exe under mono as a child process on Port; xunit shares one instance across
 * every test in a class. Start blocks until the server writes its first line, and Dispose kills
 * the process tree. Because Port is fixed when the fixture is built, calling Dispose and then
 * Start brings the server back at the same address.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KPeConfiBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server with mono on a free port for the tests of a class.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public readonly int Port = FreePort();
        private Process server;

        public AppServerFixture()
        {
            Start();
        }

        public static int FreePort()
        {
            // Binding to port 0 makes the system pick an unused loopback port, which is read back
            // from LocalEndpoint before the listener is released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true });
            // The server writes this line only after host.Open returns, so it serves as the ready
            // signal; a null line means the process ended first.
            Task<string> line = server.StandardOutput.ReadLineAsync();
            if (!line.Wait(30000) || line.Result == null)
            {
                throw new TimeoutException("the stand-in application server did not start");
            }
        }

        public void Dispose()
        {
            server.Kill(true);
            server.WaitForExit();
        }
    }
}
