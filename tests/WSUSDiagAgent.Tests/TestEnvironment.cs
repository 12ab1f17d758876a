using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;
using WsusServer;
using Xunit;

// the tests share the registry, the descriptions file and the console's state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WSUSDiagAgent.Tests
{
    /// <summary>
    /// A Mono registry of the tests' own, and WSUS stand-ins on this machine.
    /// </summary>
    internal static class TestEnvironment
    {
        private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

        static TestEnvironment()
        {
            // Runs before any member of this class, so Mono keeps the registry the tests write
            // under the test output folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        public static string StandInFiles
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files"); }
        }

        public static void SetPolicy(string wuServer, string wuStatusServer, int? useWUServer = 1, int? noAutoUpdate = 0)
        {
            // Removing the whole tree first stops an earlier test's values, such as a UseWUServer
            // this call omits, from surviving; false means no error when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            using (var key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            using (var au = key.CreateSubKey("AU"))
            {
                key.SetValue("WUServer", wuServer);
                key.SetValue("WUStatusServer", wuStatusServer);
                au.SetValue("AUOptions", 4, RegistryValueKind.DWord);
                // A null leaves the value out, for tests of a policy that lacks it.
                if (useWUServer.HasValue)
                {
                    au.SetValue("UseWUServer", useWUServer.Value, RegistryValueKind.DWord);
                }
                if (noAutoUpdate.HasValue)
                {
                    au.SetValue("NoAutoUpdate", noAutoUpdate.Value, RegistryValueKind.DWord);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the caller
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A WSUS stand-in on a free port that serves the stand-in's files; the policy names it as the server.
        /// </summary>
        public static WsusStandIn StartConfiguredServer()
        {
            var port = FreePort();
            var address = string.Format("http://localhost:{0}", port);
            SetPolicy(address, address);
            return new WsusStandIn(port, StandInFiles);
        }

        /// <summary>
        /// A proxy that answers each request with an empty 200 and keeps its first line; with credentials, only a request
        /// that gives them is answered so, and the others get a 407 that asks for them. With a login page, each request is sent
        /// there, and the page's own request gets a 407.
        /// </summary>
        public static void AnswerAsProxy(TcpListener proxy, List<string> requests, string credentials = null, string loginPage = null)
        {
            // AcceptTcpClient throws once the listener is stopped, which ends this loop.
            try
            {
                while (true)
                {
                    using (var client = proxy.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var request = reader.ReadLine();
                        var authorized = credentials == null;
                        string header;
                        while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                        {
                            // Once authorized, later headers are not compared; with no credentials
                            // it is true from the start, so null is never encoded.
                            authorized = authorized || header == "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(credentials));
                        }
                        if (authorized)
                        {
                            requests.Add(request);
                        }
                        var status = authorized ? "200 OK" : "407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"";
                        if (loginPage != null)
                        {
                            // The login page's rule replaces the authorization outcome; its own
                            // request is recognized as a GET of the root path.
                            status = request.StartsWith("GET / ") ? "407 Proxy Authentication Required" : "302 Found\r\nLocation: " + loginPage;
                        }
                        // Each connection is answered once and closed, so these headers tell the
                        // client not to reuse it.
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the proxy was stopped
            }
        }
    }
}
