/*
 * Runs the console program's non-public static Main through reflection with console output
 * captured, and checks what a run writes to the console and to its report file, that the proxy
 * options reach the proxy, that a stale descriptions file is downloaded through the proxy, and
 * that an unknown option only prints the usage. Each run first sets XMLHelper.LastUpdatedDate,
 * which decides whether the program asks for new descriptions; TestEnvironment supplies the
 * registry policy, a local server and a TcpListener acting as a proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WSUSDiagAgentConsole;
using WSUSDiagAgentLib;
using Xunit;

namespace WSUSDiagAgent.Tests
{
    public class ConsoleEngineTests
    {
        private static string StartDiagnostic(params string[] args)
        {
            // the descriptions file counts as downloaded today, so the program asks for no new one
            return StartDiagnostic(DateTime.Now, args);
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter so everything Main prints comes back as a string;
        /// the finally block restores the old writer even when Invoke throws, so a failed run
        /// cannot leave later tests writing into this buffer.
        /// </summary>
        private static string StartDiagnostic(DateTime descriptionsDate, params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Set before Main runs, because Main reads this date to decide whether to download
                // the descriptions file again.
                XMLHelper.LastUpdatedDate = descriptionsDate;
                // Main is found with NonPublic | Static, and the argument array is wrapped as its
                // single parameter.
                typeof(ConsoleEngine).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void DiagnosticWritesTheThreeStepsToTheFile()
        {
            // A random name in the temp folder, given as /filename:, receives the report; it is
            // read back and deleted after the run.
            var fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string output;
            // The server must stay up for the whole run so the connectivity step can reach it.
            using (TestEnvironment.StartConfiguredServer())
            {
                output = StartDiagnostic("/filename:" + fileName);
            }

            var lines = File.ReadAllLines(fileName);
            File.Delete(fileName);
            Assert.StartsWith("Diagnostic started", output.TrimStart());
            Assert.EndsWith("Diagnostic complete", output.TrimEnd());
            // Expected layout: two header lines starting with "# ", then "Machine state", the
            // settings and connectivity sections, and iuident.cab on the last line.
            Assert.StartsWith("# ", lines[0]);
            Assert.StartsWith("# ", lines[1]);
            Assert.StartsWith("Machine state", lines[2]);
            Assert.Contains("Windows Update Agent configuration settings", lines);
            Assert.Contains("WSUS Server Connectivity", lines);
            // The padding and trailing space are part of the expected line, so changing the
            // report's column widths breaks this assertion.
            Assert.Contains("  WUServer and WUStatusServer are identical:         Yes ", lines);
            Assert.StartsWith("  iuident.cab:", lines[lines.Length - 1]);
        }

        [Fact]
        public async Task ProxyGetsTheUserAndPasswordAsTyped()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var requests = new List<string>();
            // With credentials, the listener records only requests whose Proxy-Authorization
            // header carries "Admin:Secret" in Basic form, so the count below counts authorized
            // requests.
            var serving = Task.Run(() => TestEnvironment.AnswerAsProxy(proxy, requests, "Admin:Secret"));
            TestEnvironment.SetPolicy("http://wsus.example", "http://wsus.example");

            StartDiagnostic("/proxy-host:http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port, "/proxy-user:Admin", "/proxy-password:Secret");
            // Stopping the listener makes AcceptTcpClient throw, which ends AnswerAsProxy, so
            // awaiting serving returns.
            proxy.Stop();
            await serving;

            Assert.Equal(4, requests.Count);
        }

        [Fact]
        public async Task DescriptionsAreDownloadedThroughTheProxy()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var requests = new List<string>();
            var serving = Task.Run(() => TestEnvironment.AnswerAsProxy(proxy, requests));
            TestEnvironment.SetPolicy("http://wsus.example", "http://wsus.example");
            // A date of yesterday makes the run start a new descriptions download.
            var yesterday = DateTime.Now.AddDays(-1);

            StartDiagnostic(yesterday, "/proxy-host:http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            // the download runs beside the checks
            for (var wait = 0; wait < 100 && XMLHelper.LastUpdatedDate == yesterday; wait++)
            {
                // Polls up to 100 times at 100 ms, about ten seconds, until LastUpdatedDate
                // changes; the proxy must stay up until then.
                Thread.Sleep(100);
            }
            proxy.Stop();
            await serving;
            // Removes the descriptions file this run left, so later tests do not read it.
            File.Delete(XMLHelper.FilePath);

            Assert.Contains("GET http://downloads.fabrikam.example/Release/Toolset/WsusErrorCodes.xml HTTP/1.1", requests);
        }

        [Fact]
        public void UnknownArgumentPrintsTheUsageAndRunsNothing()
        {
            // An unknown option makes Main print the usage and return before the diagnostic
            // starts.
            var output = StartDiagnostic("/unknown");

            Assert.Contains("Usage:", output);
            Assert.DoesNotContain("Diagnostic started", output);
        }
    }
}
