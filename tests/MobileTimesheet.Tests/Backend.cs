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
    /// The TimesheetServer stand-in, started once for the test run on a free loopback port.
    /// </summary>
    public static class Backend
    {
        private static readonly Lazy<string> Started = new Lazy<string>(Start);

        public static string Url => Started.Value;

        private static string Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // tests/MobileTimesheet.Tests/bin/<configuration>/net10.0 -> stubs/TimesheetServer/bin/...
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            var server = Path.Combine(root, "stubs", "TimesheetServer", "bin", output.Parent.Name, output.Name, "TimesheetServer.dll");
            var url = $"http://127.0.0.1:{port}";
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {url}") { RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();

            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetStringAsync(url + "/tenants.json").Wait();
                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(200);
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Points the app's settings at the server and resolves the seed tenant.
        /// </summary>
        public static void UseTenantDirectory()
        {
            Constants.TenantDirectoryUrl = Url + "/tenants.json";
            Constants.BaseEndpoint = null;
        }
    }
}
