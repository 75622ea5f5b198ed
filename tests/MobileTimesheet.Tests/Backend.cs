/*
 * Runs the TimesheetServer stub as a child dotnet process on a free loopback port and points the
 * app's Constants at it. Start kills the previous process before launching, and each launched
 * process is killed when the test host exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MobileTimesheet.Commons;

namespace MobileTimesheet.Tests
{
    /// <summary>
    /// The TimesheetServer stand-in on a free loopback port, started afresh for each test so the
    /// seed data is all it holds.
    /// </summary>
    public static class Backend
    {
        private static Process _server;

        public static string Url { get; private set; }

        private static void Start()
        {
            _server?.Kill();
            // Port 0 lets the system pick a free port; the listener stops at once so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // tests/MobileTimesheet.Tests/bin/<configuration>/net10.0 -> stubs/TimesheetServer/bin/...
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // From .../MobileTimesheet.Tests/bin/Debug/net10.0, five Parent steps reach the
            // repository root; the configuration and framework folder names are reused for the
            // server's path.
            var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            var server = Path.Combine(root, "stubs", "TimesheetServer", "bin", output.Parent.Name, output.Name, "TimesheetServer.dll");
            Url = $"http://127.0.0.1:{port}";
            var process = _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {Url}") { RedirectStandardOutput = true });
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();

            using (var client = new HttpClient())
            {
                // Up to 100 tries, 100 ms apart, about ten seconds; if the server never answers,
                // Start returns without an error.
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetStringAsync(Url + "/tenants.json").Wait();
                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a fresh server and points the app's settings at it.
        /// </summary>
        public static void UseTenantDirectory()
        {
            Start();
            Constants.TenantDirectoryUrl = Url + "/tenants.json";
            // Cleared so that GetApiUrl must resolve the tenant again.
            Constants.BaseEndpoint = null;
        }
    }
}
