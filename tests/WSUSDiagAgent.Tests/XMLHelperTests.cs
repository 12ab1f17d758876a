/*
 * Checks XMLHelper's descriptions file: a missing file is written with nine default codes, a code
 * the file lacks gives the fallback text, and LoadFile replaces a broken file with one served over
 * HTTP. The tests share XMLHelper.FilePath and its static state, so each deletes or rewrites the
 * file it uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WsusServer;
using WSUSDiagAgentLib;
using Xunit;

namespace WSUSDiagAgent.Tests
{
    public class XMLHelperTests
    {
        [Fact]
        public void MissingDescriptionsFileIsWrittenWithTheNineCodes()
        {
            // With no file, the lookup writes the defaults, so the file exists afterwards.
            File.Delete(XMLHelper.FilePath);

            XMLHelper.GetCodeDescription(404);

            var codes = XDocument.Parse(File.ReadAllText(XMLHelper.FilePath)).Root.Elements("Code").ToList();
            // Keys are sorted before comparing, so their order in the file does not matter.
            Assert.Equal(new[] { 1, 2, 3, 4, 401, 403, 404, 407, 500 }, codes.Select(code => (int)code.Attribute("Key")).OrderBy(key => key));
            Assert.All(codes, code => Assert.False(string.IsNullOrWhiteSpace((string)code.Attribute("Description"))));
        }

        [Fact]
        public void CodeThatTheFileLacksHasNoDescription()
        {
            // 999 is not among the nine codes, so the fallback text comes back.
            Assert.Equal("Error description is unavailable", XMLHelper.GetCodeDescription(999));
        }

        [Fact]
        public void LoadFileReplacesTheFileWithWhatWasServed()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var served = "<?xml version=\"1.0\" encoding=\"utf-8\"?><CodeValues><Code Key=\"3\" Description=\"Served\" /></CodeValues>";
            // a partial download is in place, and reading it fails
            File.WriteAllText(XMLHelper.FilePath, served.Substring(0, 60));
            // Clearing the cached codes forces the next lookup to read the truncated file, and its
            // failure yields the fallback text.
            XMLHelper.CodeValues.Clear();
            Assert.Equal("Error description is unavailable", XMLHelper.GetCodeDescription(3));
            File.WriteAllText(Path.Combine(folder, "WsusErrorCodes.xml"), served);
            var port = TestEnvironment.FreePort();
            try
            {
                using (new WsusStandIn(port, folder))
                {
                    // WebUrl points at the local server, which must stay up while LoadFile
                    // downloads.
                    XMLHelper.WebUrl = string.Format("http://localhost:{0}/WsusErrorCodes.xml", port);
                    XMLHelper.LoadFile();
                }

                // The file must match the served text exactly.
                Assert.Equal(served, File.ReadAllText(XMLHelper.FilePath));
            }
            finally
            {
                // Runs even when an assertion fails, so no test inherits this file.
                File.Delete(XMLHelper.FilePath);
            }
        }
    }
}
