using System;
using System.Collections.Generic;
using System.IO;
using WSUSDiagAgentConsole;
using Xunit;

namespace WSUSDiagAgent.Tests
{
    public class ConsoleEngineTests
    {
        private static string StartDiagnostic(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                ConsoleEngine.StartDiagnostic(new List<string>(args));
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
            var fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string output;
            using (TestEnvironment.StartConfiguredServer())
            {
                output = StartDiagnostic("/filename:" + fileName);
            }

            var lines = File.ReadAllLines(fileName);
            File.Delete(fileName);
            Assert.StartsWith("Diagnostic started", output.TrimStart());
            Assert.EndsWith("Diagnostic complete", output.TrimEnd());
            Assert.StartsWith("# ", lines[0]);
            Assert.StartsWith("# ", lines[1]);
            Assert.StartsWith("Machine state", lines[2]);
            Assert.Contains("Windows Update Agent configuration settings", lines);
            Assert.Contains("WSUS Server Connectivity", lines);
            Assert.Contains("  WUServer and WUStatusServer are identical:         Yes ", lines);
            Assert.StartsWith("  iuident.cab:", lines[lines.Length - 1]);
        }

        [Fact]
        public void UnknownArgumentPrintsTheUsageAndRunsNothing()
        {
            var output = StartDiagnostic("/unknown");

            Assert.Contains("Usage:", output);
            Assert.DoesNotContain("Diagnostic started", output);
        }
    }
}
