/*
 * Runs the diagnostic from the command line. Main lowercases each switch name, logs the arguments,
 * sets the URL the descriptions come from and calls StartDiagnostic. StartDiagnostic either prints
 * usage or does the run: it builds an optional WebProxy from the proxy switches, starts a thread
 * that refreshes the description file, runs the Controller, and can export the results to a text
 * file. The Controller reports progress through ControllerResponse. That callback reads
 * _controller and uses the static curentStep to print each step's header once, then the newest
 * result of that step.
 */
using SolarWinds.FreeTools.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WSUSDiagAgentLib;
using WSUSDiagAgentLib.Containers;

namespace WSUSDiagAgentConsole
{
    public class ConsoleEngine
    {
        /// <summary>
        /// Static proxy values set by StartDiagnostic. This nested class hides the generated
        /// WSUSDiagAgentConsole.Settings, so Main must use the fully qualified name to reach
        /// WebUrl.
        /// </summary>
        private class Settings
        {
            public static bool UseProxy { get; set; }

            public static bool ProxyWithAuthorization { get; set; }

            public static string ProxyAddress { get; set; }

            public static string ProxyUsername { get; set; }

            public static string ProxyPassword { get; set; }
        }

        private const string LongApplicationName = "Fabrikam® Diagnostic Tool for the WSUS Agent";

        private static Controller _controller = null;

        /// <summary>
        /// An argument counts as known if it contains at least one of these substrings. The "?"
        /// entry matches "/?".
        /// </summary>
        private static string[] defaultArgs = new string[] { "/filename", "/proxy-host", "/proxy-user", "/proxy-password", "?" };

        /// <summary>
        /// Last step whose header was printed. It starts at None, so the first response from the
        /// controller always prints a header.
        /// </summary>
        private static Steps curentStep = Steps.None;

        private static void Main(string[] args)
        {
            Logger.InitLogger();
            // Only the part before the first colon is lowercased, so values keep their case. For
            // example, "/FileName:C:\Out.txt" becomes "/filename:C:\Out.txt", while an argument
            // with no colon is lowercased whole.
            List<string> argsList = (from s in args
                                     select s.Contains(":") ? s.Substring(0, s.IndexOf(':')).ToLowerInvariant() + s.Substring(s.IndexOf(':')) : s.ToLowerInvariant()).ToList();
            LogArgs(argsList);
            // Must be set before StartDiagnostic starts the UpdateFileIfNeeded thread, which uses
            // this URL.
            XMLHelper.WebUrl = WSUSDiagAgentConsole.Settings.Default.WebUrl;
            StartDiagnostic(argsList);
        }

        private static void LogArgs(List<string> argsList)
        {
            var sb = new StringBuilder();
            foreach (var arg in argsList)
            {
                // The password switch is left out so its value never reaches the debug log.
                if (!arg.StartsWith("/proxy-password", StringComparison.InvariantCultureIgnoreCase))
                {
                    sb.Append(arg);
                    sb.Append(" | ");
                }
            }
            Logger.Log.Debug(string.Format("Arg list: {0}", sb.ToString()));
        }

        public static void StartDiagnostic(List<string> argList)
        {
            // Usage is shown for an explicit "/?" or when any argument matches no known switch. An
            // empty list passes this check and runs with defaults.
            if (argList.Contains("/?") || NoValidArgs(argList))
            {
                Logger.Log.Info(string.Format("{0} Console Started", LongApplicationName));
                Console.WriteLine();
                Console.WriteLine(string.Format("Usage: {0} [/filename:<filename>] [/proxy-host:<host>] [/proxy-password:<password>] [/?]", Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName)));
                Console.WriteLine("Arguments:");
                Console.WriteLine("\t/filename:<filename> -- output to console and file");
                Console.WriteLine("\t/proxy-host:<host> -- proxy to test web service connectivity with");
                Console.WriteLine("\t/proxy-user:<user> -- proxy user to test web service connectivity with");
                Console.WriteLine("\t/proxy-password:<password> -- proxy password to test web service connectivity with");
                Console.WriteLine("\t/? -- shows help");

                return;
            }
            // Matching uses Contains, so "/proxy" matches all three proxy switches. useProxy is
            // therefore true even when only a user or password is given.
            bool toFile = argList.Where((s) => s.Contains("/filename")).Count() > 0;
            bool useProxy = argList.Where((s) => s.Contains("/proxy")).Count() > 0;

			WebProxy proxy = null;
            if (useProxy)
            {
                Logger.Log.Debug("Proxy detected");
                Settings.UseProxy = true;

                if (argList.Where((s) => s.Contains("/proxy-host")).Count() > 0)
                {
                    Settings.ProxyAddress = GetValueFromArg(argList.Where((s) => s.Contains("/proxy-host")).FirstOrDefault());
                    Logger.Log.Debug(string.Format("Proxy Address: {0}", Settings.ProxyAddress));
                }

                if (argList.Where((s) => s.Contains("/proxy-user")).Count() > 0)
                {
                    Settings.ProxyUsername = GetValueFromArg(argList.Where((s) => s.Contains("/proxy-user")).FirstOrDefault());
                    Logger.Log.Debug(string.Format("Proxy User: {0}", Settings.ProxyUsername));
                }

                if (argList.Where((s) => s.Contains("/proxy-password")).Count() > 0)
                {
                    Settings.ProxyPassword = GetValueFromArg(argList.Where((s) => s.Contains("/proxy-password")).FirstOrDefault());
                    Logger.Log.Debug("Proxy Password detected");
                }

                // Only the user name decides whether credentials are used. ProxyPassword may still
                // be null here.
                Settings.ProxyWithAuthorization = !string.IsNullOrEmpty(Settings.ProxyUsername);

                // A user name means the proxy needs credentials
                if (Settings.ProxyWithAuthorization)
                {
                    System.Net.ICredentials credentials = new NetworkCredential(Settings.ProxyUsername, Settings.ProxyPassword);
                    // The true argument bypasses the proxy for local addresses. No bypass list is
                    // given.
                    proxy = new WebProxy(Settings.ProxyAddress, true, null, credentials);
                }
                else
                // The case when you can use proxy without login credentials
                {
                    // Without an address no WebProxy is built, so proxy stays null even though
                    // Settings.UseProxy is true and is passed to the Controller.
                    if (!string.IsNullOrEmpty(Settings.ProxyAddress))
                        proxy = new WebProxy(Settings.ProxyAddress);
                }
            }
            // the descriptions are downloaded through the proxy of the command line
            XMLHelper.Proxy = proxy;
            // The refresh runs at the same time as Controller.Execute and is not joined. A new
            // Thread is a foreground thread by default, so the process does not exit until it
            // ends.
            Thread thread = new Thread(XMLHelper.UpdateFileIfNeeded);
            thread.Start();
            Console.WriteLine("Diagnostic started. Press Ctrl+C to cancel");

            // ControllerResponse is passed as the callback. _controller is assigned before Execute
            // runs, so the callback can read its state lists.
            _controller = new Controller(Settings.UseProxy, proxy, ControllerResponse);
            _controller.Execute();

            if (toFile)
            {
                Logger.Log.Debug("Export to file detected");
                var fileName = GetValueFromArg(argList.Where((s) => s.Contains("/filename")).FirstOrDefault());
                Logger.Log.Debug(string.Format("Export to file: {0}", fileName));

                string exportFailed = string.Empty;
                // The flags choose which step sections are written. exportFailed comes back
                // non-empty only on failure.
                ExportHelper.ExportToTxt(fileName, LongApplicationName, _controller, ExportStepTypes.MachineStatus | ExportStepTypes.ConfigurationStatus | ExportStepTypes.ConectivityStatus, out exportFailed);

                if (!string.IsNullOrEmpty(exportFailed))
                {
                    Console.WriteLine();
                    Console.WriteLine(string.Format("Export to file failed: {0}", exportFailed));
                    Logger.Log.Debug(string.Format("Export to file failed: {0}", exportFailed));
                }

            }
        }

        private static string GetValueFromArg(string argument)
        {
            return argument.Substring(argument.IndexOf(":") + 1);
        }

        public static void ControllerResponse(Steps step, RunState state)
        {
            Logger.Log.Debug(string.Format("Response received: Step--{0} State--{1}", Enum.GetName(typeof(Steps), step), Enum.GetName(typeof(RunState), state)));
            // The step header is printed only when the step changes. Later responses for the same
            // step print only their newest property.
            if (step != curentStep)
            {
                string description = string.Empty;

                if (step == Steps.MachineCheck)
                {
                    // Each branch picks the state list that matches the step. For any other step
                    // the description stays empty, and an empty line is printed.
                    description = ExportHelper.GetReadableStepString(_controller.MachineStates);
                }
                if (step == Steps.ServerCheck)
                {
                    description = ExportHelper.GetReadableStepString(_controller.ServerFilesStates);
                }
                if (step == Steps.ConfingCheck)
                {
                    description = ExportHelper.GetReadableStepString(_controller.ConfigurationStates);
                }

                Console.WriteLine();
                Console.WriteLine(description);

                curentStep = step;
            }

            // Prints the most recently added property of the current step. The Count check
            // prevents reading index -1 of an empty list.
            if (step == Steps.MachineCheck && _controller.MachineStates.Properties.Count > 0)
            {
                PropertyContainer lastProperty = _controller.MachineStates.Properties[_controller.MachineStates.Properties.Count - 1];
                var resultString = ExportHelper.GetReadablePropertyString(lastProperty);
                Console.WriteLine(resultString);
            }

            if (step == Steps.ServerCheck && _controller.ServerFilesStates.Properties.Count > 0)
            {
                PropertyContainer lastProperty = _controller.ServerFilesStates.Properties[_controller.ServerFilesStates.Properties.Count - 1];
                var resultString = ExportHelper.GetReadablePropertyString(lastProperty);
                Console.WriteLine(resultString);
            }

            if (step == Steps.ConfingCheck && _controller.ConfigurationStates.Properties.Count > 0)
            {

                PropertyContainer lastProperty = _controller.ConfigurationStates.Properties[_controller.ConfigurationStates.Properties.Count - 1];
                var resultString = ExportHelper.GetReadablePropertyString(lastProperty);
                Console.WriteLine(resultString);
            }

            // The Canceled and Finished messages depend only on state, so they print whatever the
            // step is.
            if (state == RunState.Canceled)
            {
                Console.WriteLine();
                Console.WriteLine("Cancelled");
            }

            if (state == RunState.Finished)
            {
                Console.WriteLine();
                Console.WriteLine("Diagnostic complete");
            }
        }

        /// <summary>
        /// Returns true as soon as one argument contains none of the defaultArgs substrings. For
        /// example, "/verbose" misses all five, so falseState equals 5 and the result is true.
        /// "/filename:x" contains "/filename", so falseState reaches only 4. An empty list returns
        /// false.
        /// </summary>
        public static bool NoValidArgs(List<string> argList)
        {
            bool result = false;
            foreach (var arg in argList)
            {
                int falseState = 0;
                foreach (var argItem in defaultArgs)
                {
                    if (!arg.Contains(argItem))
                    {
                        falseState++;
                    }
                }

                // An argument is unknown only when every entry in defaultArgs failed to match it.
                if (falseState == defaultArgs.Length)
                {
                    result = true;
                    break;
                }
            }

            if(result)
            {
                Logger.Log.Debug("Args are not valid");
            }

            return result;
        }
    }
}
