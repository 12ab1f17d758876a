/*
 * Runs the Controller end to end against registry policies written by TestEnvironment, and checks
 * the state it gives each configuration setting and each server file. The callback passed to the
 * constructor records every step the run reports into _steps, which the first test reads to show
 * the server check ran.
 */
using System.Collections.Generic;
using System.Linq;
using WSUSDiagAgentLib;
using WSUSDiagAgentLib.Containers;
using Xunit;

namespace WSUSDiagAgent.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with an empty list.
        /// </summary>
        private readonly List<Steps> _steps = new List<Steps>();

        private Controller Execute()
        {
            // No proxy: the flag is false and the proxy null.
            var controller = new Controller(false, null, (step, state) => _steps.Add(step));
            controller.Execute();
            return controller;
        }

        [Fact]
        public void ConfiguredClientReachesTheServerAndFindsItsFiles()
        {
            using (TestEnvironment.StartConfiguredServer())
            {
                var controller = Execute();

                // Seven settings and five server files, all Good, when the policy names a
                // reachable server.
                Assert.Equal(7, controller.ConfigurationStates.Properties.Count);
                Assert.All(controller.ConfigurationStates.Properties, property => Assert.Equal(States.Good, property.State));
                Assert.Contains(Steps.ServerCheck, _steps);
                Assert.Equal(5, controller.ServerFilesStates.Properties.Count);
                Assert.All(controller.ServerFilesStates.Properties, property => Assert.Equal(States.Good, property.State));
                Assert.Equal(RunState.Finished, controller.State);
            }
        }

        [Theory]
        [InlineData("http://localhost:8530", "http://status.example:8530")]
        [InlineData("localhost:8530", "localhost:8530")]
        public void InvalidServerConfigurationStopsTheRunBeforeTheConnectivityCheck(string wuServer, string wuStatusServer)
        {
            // Each row makes the configuration invalid: WUServer and WUStatusServer differ, or
            // both lack the http scheme.
            TestEnvironment.SetPolicy(wuServer, wuStatusServer);

            var controller = Execute();

            Assert.Equal(States.Bad, controller.ConfigurationStates.State);
            // The last setting is the one marked Bad, and the server files hold only an error
            // description, so the run stopped before checking any file.
            Assert.Equal(States.Bad, controller.ConfigurationStates.Properties.Last().State);
            Assert.Equal("Connectivity check is impossible", controller.ServerFilesStates.Message);
            Assert.Equal("Error description", controller.ServerFilesStates.Properties.Single().Title);
        }

        [Fact]
        public void DisabledAutomaticUpdatesAndMissingUseWUServerReadBad()
        {
            // UseWUServer left out reads as "Not set" and Bad; NoAutoUpdate 1 reads Bad, while the
            // AUOptions value 4 that SetPolicy always writes reads Good.
            TestEnvironment.SetPolicy("http://localhost:1", "http://localhost:1", useWUServer: null, noAutoUpdate: 1);

            // Keyed by Title, which holds the registry value name; ToDictionary throws if two
            // properties share a title.
            var properties = Execute().ConfigurationStates.Properties.ToDictionary(property => property.Title);

            Assert.Equal(States.Bad, properties["NoAutoUpdate"].State);
            Assert.Equal(States.Bad, properties["UseWUServer"].State);
            Assert.Equal("Not set", properties["UseWUServer"].Value);
            Assert.Equal(States.Good, properties["AUOptions"].State);
        }
    }
}
