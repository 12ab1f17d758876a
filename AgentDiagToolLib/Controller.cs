/*
 * Runs a three-stage diagnostic of the local update agent and fills three StepPropertiesContainer
 * result groups that callers read or export. Execute clears the result lists and runs the machine
 * checks, then the configuration checks. Only when State is still Running does it hand the
 * configuration checker's WUServer value to a ServerConnectivityChecker. State is shared: outside
 * code cancels by setting it to Canceled, a failing configuration check sets it to Finished to
 * stop the run, and the connectivity checker reads it between requests. The callback receives a
 * step and run state after each check so a caller can show progress.
 */
using System;
using System.Collections.Generic;
using System.Net;
using WSUSDiagAgentLib.Containers;
using SolarWinds.FreeTools.Logging;

namespace WSUSDiagAgentLib
{
    public class Controller
    {
        /// <summary>
        /// Progress sink called directly, on the thread running Execute, with the current step and
        /// run state after each recorded check.
        /// </summary>
        private readonly Action<Steps, RunState> _callback;
        /// <summary>
        /// One checker instance serves every stage, so the WUServer value read for the connectivity
        /// stage comes from the same object the configuration checks ran on.
        /// </summary>
        private readonly ConfigurationChecker _configurationChecker;
        private readonly WebProxy _proxy;
        /// <summary>
        /// Passed unchanged to each ServerConnectivityChecker, which applies the proxy to plain web
        /// requests only when this is true.
        /// </summary>
        private readonly bool _useProxy;

        /// <summary>
        /// Replaced with a new instance on every ExecuteConnectivityValidation call.
        /// </summary>
        private AgentDiagToolLib.ServerConnectivityChecker _connectivityChecker;

        public Controller(bool useProxy, WebProxy proxy, Action<Steps, RunState> callback)
        {
            _useProxy = useProxy;
            _proxy = proxy;
           
            _callback = callback;
            // Each group starts Good and is only lowered to Bad by a failing check. Execute clears
            // the properties but never resets this State, so a group that turned Bad stays Bad on
            // later runs of the same instance.
            MachineStates = new StepPropertiesContainer("Machine state") { State = States.Good };
            ServerFilesStates = new StepPropertiesContainer("WSUS Server Connectivity") { State = States.Good };
            ConfigurationStates = new StepPropertiesContainer("Windows Update Agent configuration settings") { State = States.Good };
            _configurationChecker = new ConfigurationChecker();
            Logger.Log.Info("Controller instance created");
        }

        /// <summary>
        /// Read at every checkpoint; setting it to Canceled from outside is how a run is stopped.
        /// Execute sets Running at the start and Finished at the normal end.
        /// </summary>
        public RunState State { get; set; }
        public StepPropertiesContainer MachineStates { get; set; }
        public StepPropertiesContainer ServerFilesStates { get; set; }
        public StepPropertiesContainer ConfigurationStates { get; set; }

        public void Execute()
        {
            // Only the Properties lists are cleared; group States and Messages from an earlier run
            // are kept.
            State = RunState.Running;
            ConfigurationStates.Properties.Clear();
            MachineStates.Properties.Clear();
            ServerFilesStates.Properties.Clear();
            ExecuteMachineValidation();
            // ExecuteMachineValidation never changes State itself, so anything other than Running
            // here means outside code changed it during the machine stage.
            if (State != RunState.Running)
            {
                if (State == RunState.Canceled)
                {
                    ServerFilesStates.Message = "Canceled";
                    ConfigurationStates.Message = "Canceled";
                    _callback(Steps.ServerCheck, RunState.Finished);
                }
                else
                {
                    // Any non-Running state other than Canceled is reported as an invalid
                    // configuration.
                    ServerFilesStates.Message = "Connectivity check is impossible";
                    ServerFilesStates.Add(new PropertyContainer { State = States.Bad, Title = "Error description", Value = "Connectivity check is impossible because of invalid configuration" });
                    _callback(Steps.ServerCheck, RunState.Finished);
                }
                // Returns without the closing (None, Finished) callback and without setting State
                // to Finished, leaving State as outside code set it.
                return;
            }

            ExecuteConfigurationValidation();
            // Finished here comes from a Bad IsServersIdentical or IsValidAddressStart result, or
            // from outside code. Either way, connectivity testing is skipped.
            if (State == RunState.Finished)
            {
                ServerFilesStates.Message = "Connectivity check is impossible";
                ServerFilesStates.Add(new PropertyContainer { State = States.Bad, Title = "Error description", Value = "Connectivity check is impossible because of invalid Windows Update Agent configuration" });
                _callback(Steps.ServerCheck, RunState.Finished);
                return;
            }

            // A cancel during the configuration stage leaves State as Canceled, so connectivity is
            // skipped, but the run still reports (None, Finished) and ends with State Finished.
            if (State == RunState.Running)
            {
                ExecuteConnectivityValidation(_configurationChecker.WUServer);
            }
            _callback(Steps.None, RunState.Finished);
            State = RunState.Finished;
        }

        public void ExecuteMachineValidation()
        {
            // Checks run in list order; each one fills the PropertyContainer it is given with a
            // title, state and value.
            var checks = new List<Action<PropertyContainer>>();
            checks.Add(_configurationChecker.IsUserAdministrator);
            checks.Add(_configurationChecker.IsUpdateServiceRunning);
            checks.Add(_configurationChecker.IsBITSStopped);
            checks.Add(_configurationChecker.OSVersion);
            checks.Add(_configurationChecker.GetAgentVersion);
            foreach (var check in checks)
            {
                try
                {
                    // Cancellation is tested before each check, so a cancel stops the remaining
                    // checks but keeps the results already added.
                    if (State == RunState.Canceled)
                    {
                        _callback(Steps.MachineCheck, RunState.Canceled);
                        return;
                    }
                    var property = new PropertyContainer();
                    check(property);
                    MachineStates.Add(property);
                    // A single Bad check marks the whole machine group Bad; later Good results
                    // never raise it back.
                    if (property.State == States.Bad)
                    {
                        MachineStates.State = States.Bad;
                    }
                    _callback(Steps.MachineCheck, RunState.Running);
                    Logger.Log.Info(string.Format("{0} {1} {2}", property.Title, property.State, property.Value));
                }
                catch (Exception ex)
                {
                    // A check that throws adds no property and leaves the group state unchanged;
                    // the loop goes on with the next check.
                    MachineStates.Message = "Error while perfoming actions";
                    Logger.Log.Error(ex);
                }
            }
        }

        public void ExecuteConfigurationValidation()
        {
            // Each step runs its check, adds the result and reports progress before State is
            // tested, so a cancel requested mid-check takes effect only after that check is
            // recorded. Bad results from the first five checks are recorded but do not change the
            // group state.
            var property = new PropertyContainer();

            _configurationChecker.NoAutoUpdate(property);
            ConfigurationStates.Add(property);
            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }

            property = new PropertyContainer();
            _configurationChecker.AUOptions(property);
            ConfigurationStates.Add(property);
            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }

            property = new PropertyContainer();
            _configurationChecker.UseWUServer(property);
            ConfigurationStates.Add(property);
            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }

            property = new PropertyContainer();
            _configurationChecker.GetWUServer(property);
            ConfigurationStates.Add(property);
            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }

            property = new PropertyContainer();
            _configurationChecker.WUStatusServer(property);
            ConfigurationStates.Add(property);
            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }

            property = new PropertyContainer();
            _configurationChecker.IsServersIdentical(property);
            ConfigurationStates.Add(property);
            // Only this check and IsValidAddressStart can end the run. A Bad result marks the
            // group Bad and sets State to Finished, which Execute reads as an unusable
            // configuration.
            if (property.State == States.Bad)
            {
                ConfigurationStates.State = States.Bad;
                State = RunState.Finished;
                _callback(Steps.ConfingCheck, RunState.Running);
                return;
            }

            _callback(Steps.ConfingCheck, RunState.Running);
            if (State == RunState.Canceled)
            {
                _callback(Steps.ConfingCheck, RunState.Canceled);
                return;
            }
            property = new PropertyContainer();
            _configurationChecker.IsValidAddressStart(property);
            ConfigurationStates.Add(property);
            if (property.State == States.Bad)
            {
                ConfigurationStates.State = States.Bad;
                State = RunState.Finished;
                _callback(Steps.ConfingCheck, RunState.Running);
                return;
            }
            // No cancel test follows the last step, because Execute inspects State right after
            // this returns.
            _callback(Steps.ConfingCheck, RunState.Running);
        }

        public void ExecuteConnectivityValidation(string serverAddress)
        {
            // The controller passes itself so the checker can read State between requests and
            // write the Canceled message into ServerFilesStates.
            _connectivityChecker = new AgentDiagToolLib.ServerConnectivityChecker(serverAddress, _useProxy, _proxy);
            _connectivityChecker.FilesAvailable(_callback, ServerFilesStates, this);
        }
    }
}
