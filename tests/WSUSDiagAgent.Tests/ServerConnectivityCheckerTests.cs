/*
 * Calls ServerConnectivityChecker.FilesAvailable directly with a fresh Controller, whose
 * ServerFilesStates collects the results and whose State the checker reads, and checks the five
 * file results for a retry on port 8530, failures by code, requests through a proxy, a proxy error
 * and cancellation. Servers are WsusStandIn instances on this machine or TcpListener proxies
 * driven by TestEnvironment.AnswerAsProxy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AgentDiagToolLib;
using AgentDiagToolLib.Containers;
using WsusServer;
using WSUSDiagAgentLib;
using WSUSDiagAgentLib.Containers;
using Xunit;

namespace WSUSDiagAgent.Tests
{
    public class ServerConnectivityCheckerTests
    {
        /// <summary>
        /// The proxy flag for both the Controller and the checker comes from whether a proxy was
        /// passed, so one argument drives both; the step callbacks do nothing.
        /// </summary>
        private static Controller FilesAvailable(string serverAddress, WebProxy proxy = null)
        {
            var controller = new Controller(proxy != null, proxy, (step, state) => { });
            new ServerConnectivityChecker(serverAddress, proxy != null, proxy).FilesAvailable((step, state) => { }, controller.ServerFilesStates, controller);
            return controller;
        }

        [Fact]
        public void NotFoundIsTriedAgainOnPort8530()
        {
            // Port 80 serves an empty folder, so each file is not found there; the checker is
            // expected to try port 8530, where the files exist, and end with all five Good. Both
            // ports must be free on the machine.
            var emptyFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            using (new WsusStandIn(80, emptyFolder))
            using (new WsusStandIn(8530, TestEnvironment.StandInFiles))
            {
                var filesState = FilesAvailable("http://localhost").ServerFilesStates;

                Assert.Equal(5, filesState.Properties.Count);
                Assert.All(filesState.Properties, file => Assert.Equal(States.Good, file.State));
                Assert.Equal(States.Good, filesState.State);
            }
        }

        /// <summary>
        /// Each address fails a different way: nothing listens on port 1, the .invalid domain does
        /// not resolve, and the space makes the URL invalid.
        /// </summary>
        [Theory]
        [InlineData("http://localhost:1", Codes.CannotConnect)]
        [InlineData("http://wsus.invalid", Codes.NameNotResolved)]
        [InlineData("http://wsus server", Codes.InvalidURL)]
        public void FailedFilesAreReportedWithTheCodeAndItsDescription(string serverAddress, Codes code)
        {
            var filesState = FilesAvailable(serverAddress).ServerFilesStates;

            Assert.Equal(States.Bad, filesState.State);
            Assert.Equal(5, filesState.Properties.Count);
            // Ensures the code has a real description, so the per-file comparison below cannot
            // pass on the fallback text alone.
            Assert.NotEqual("Error description is unavailable", XMLHelper.GetCodeDescription((int)code));
            foreach (var file in filesState.Properties)
            {
                // Each file's Message is a ServerResponseContainer carrying the code, and its text
                // is that code's description.
                Assert.Equal((int)code, ((ServerResponseContainer)file.Message).ErrorCode);
                Assert.Equal(XMLHelper.GetCodeDescription((int)code), file.Message.ToString());
            }
        }

        [Fact]
        public async Task FileRequestsGoThroughTheProxy()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var requests = new List<string>();
            // Without credentials, the listener answers every request with an empty 200 and
            // records its first line.
            var serving = Task.Run(() => TestEnvironment.AnswerAsProxy(proxy, requests));

            var files = FilesAvailable("http://wsus.example", new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port)).ServerFilesStates.Properties;
            proxy.Stop();
            await serving;

            // Through a proxy, the request line carries the full URL, which shows the file path
            // asked for.
            Assert.Contains("GET http://wsus.example/selfupdate/iuident.cab HTTP/1.1", requests);
            // Five files give four requests, and only the files after the first are required to be
            // Good.
            Assert.Equal(4, requests.Count);
            Assert.All(files.Skip(1), file => Assert.Equal(States.Good, file.State));
        }

        [Fact]
        public async Task ErrorFromTheProxyIsReportedOncePerFile()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var proxyAddress = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/";
            // With a login page, each request gets a 302 to the proxy's own root, and the request
            // for that root gets a 407.
            var serving = Task.Run(() => TestEnvironment.AnswerAsProxy(proxy, new List<string>(), loginPage: proxyAddress));

            var files = FilesAvailable("http://wsus.example", new WebProxy(proxyAddress)).ServerFilesStates.Properties;
            proxy.Stop();
            await serving;

            Assert.Equal(5, files.Count);
            // The redirect leads to the 407, which each file after the first reports once as its
            // value.
            Assert.All(files.Skip(1), file => Assert.Equal("Error: ProxyAuthenticationRequired", file.Value));
        }

        [Fact]
        public void CancelStopsTheChecks()
        {
            // State set to Canceled before the call makes the checker stop before any file.
            var controller = new Controller(false, null, (step, state) => { }) { State = RunState.Canceled };

            new ServerConnectivityChecker("http://localhost:1", false, null).FilesAvailable((step, state) => { }, controller.ServerFilesStates, controller);

            // A canceled run sets the message to "Canceled" and adds no file results.
            Assert.Equal("Canceled", controller.ServerFilesStates.Message);
            Assert.Empty(controller.ServerFilesStates.Properties);
        }
    }
}
