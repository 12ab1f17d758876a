/*
 * Runs the machine and Windows Update policy checks, each public method filling one
 * PropertyContainer. Every check sets Title and Value, then State through SetState or SetYesNo;
 * when the result is bad, it also sets Message. Policy values come from HKLM through ReadPolicy. A
 * missing key, a missing value or a value of an unexpected type becomes null and is shown as "Not
 * set". GetWUServer and WUStatusServer store what they read, and IsServersIdentical and
 * IsValidAddressStart compare those stored values, so those two must run after them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using WSUSDiagAgentLib.Containers;

namespace WSUSDiagAgentLib
{
    /// <summary>
    /// Checks the machine and the Windows Update Agent policy in the registry.
    /// </summary>
    public class ConfigurationChecker
    {
        private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        private const string AUKey = PolicyKey + @"\AU";
        /// <summary>
        /// Shown by FormatValue in place of a null value, so a missing policy value still gives a
        /// readable result.
        /// </summary>
        private const string NotSet = "Not set";

        /// <summary>
        /// The AUOptions values that have a meaning here. Any other number, such as 1 or 7, is
        /// shown as the bare number and marked bad.
        /// </summary>
        private static readonly Dictionary<int, string> AUOptionTexts = new Dictionary<int, string>
        {
            { 2, "Notify before download" },
            { 3, "Download automatically and notify before install" },
            { 4, "Download automatically and install on a schedule" },
            { 5, "The local administrator chooses the setting" }
        };

        /// <summary>
        /// Written only by WUStatusServer and read only by IsServersIdentical. It stays null until
        /// WUStatusServer runs.
        /// </summary>
        private string _wuStatusServer;

        /// <summary>
        /// The WSUS server of the policy, read by <see cref="GetWUServer"/>.
        /// </summary>
        public string WUServer { get; private set; }

        #region Machine state

        public void IsUserAdministrator(PropertyContainer property)
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // IsInRole looks at the token of this process. Under UAC, an administrator who runs
            // the tool without elevation holds a filtered token, and this reports No.
            SetYesNo(property, "User has administrator rights", principal.IsInRole(WindowsBuiltInRole.Administrator), "Run the tool as an administrator");
        }

        public void IsUpdateServiceRunning(PropertyContainer property)
        {
            property.Title = "Windows Update service";
            // ServiceController.Status throws InvalidOperationException when no service of that
            // name exists, and GetServiceStatus does not catch it.
            var status = GetServiceStatus("wuauserv");
            property.Value = status;
            SetState(property, status == ServiceControllerStatus.Running, "The Windows Update service is not running");
        }

        public void IsBITSStopped(PropertyContainer property)
        {
            property.Title = "Background Intelligent Transfer Service";
            var status = GetServiceStatus("BITS");
            property.Value = status;
            // Any status other than Stopped counts as good, including StartPending, StopPending
            // and Paused.
            SetState(property, status != ServiceControllerStatus.Stopped, "BITS is stopped");
        }

        public void OSVersion(PropertyContainer property)
        {
            property.Title = "Operating system version";
            property.Value = Environment.OSVersion.VersionString;
            property.State = States.Good;
        }

        public void GetAgentVersion(PropertyContainer property)
        {
            var path = Path.Combine(Environment.SystemDirectory, "wuaueng.dll");
            property.Title = "Windows Update Agent version";
            var found = File.Exists(path);
            property.Value = found ? FileVersionInfo.GetVersionInfo(path).FileVersion : "Not found";
            SetState(property, found, "wuaueng.dll is not in the system folder");
        }

        #endregion

        #region Windows Update Agent configuration

        public void NoAutoUpdate(PropertyContainer property)
        {
            var value = ReadNumber(AUKey, "NoAutoUpdate");
            property.Title = "NoAutoUpdate";
            property.Value = FormatValue(value);
            // Only the value 1 is bad. A missing value reads as null, and null != 1 is true, so
            // "Not set" counts as good.
            SetState(property, value != 1, "Automatic updates are turned off");
        }

        public void AUOptions(PropertyContainer property)
        {
            var value = ReadNumber(AUKey, "AUOptions");
            string text = null;
            // TryGetValue runs only when a number was read; otherwise text stays null. For
            // example, 4 gives "4 - Download automatically and install on a schedule" and is good,
            // 7 gives "7" and is bad, and a missing value gives "Not set" and is bad.
            var known = value.HasValue && AUOptionTexts.TryGetValue(value.Value, out text);
            property.Title = "AUOptions";
            property.Value = known ? string.Format("{0} - {1}", value, text) : FormatValue(value);
            SetState(property, known, "AUOptions must be 2, 3, 4 or 5");
        }

        public void UseWUServer(PropertyContainer property)
        {
            var value = ReadNumber(AUKey, "UseWUServer");
            property.Title = "UseWUServer";
            property.Value = FormatValue(value);
            // Only exactly 1 is good. Both 0 and a missing value are reported as bad.
            SetState(property, value == 1, "The agent does not use the server in WUServer");
        }

        public void GetWUServer(PropertyContainer property)
        {
            // Stored in the WUServer property because IsServersIdentical and IsValidAddressStart
            // read it later. A value that is not a string, such as a DWORD, becomes null.
            WUServer = ReadString(PolicyKey, "WUServer");
            property.Title = "WUServer";
            property.Value = FormatValue(WUServer);
            SetState(property, !string.IsNullOrEmpty(WUServer), "WUServer is not set");
        }

        public void WUStatusServer(PropertyContainer property)
        {
            _wuStatusServer = ReadString(PolicyKey, "WUStatusServer");
            property.Title = "WUStatusServer";
            property.Value = FormatValue(_wuStatusServer);
            SetState(property, !string.IsNullOrEmpty(_wuStatusServer), "WUStatusServer is not set");
        }

        public void IsServersIdentical(PropertyContainer property)
        {
            SetYesNo(property, "WUServer and WUStatusServer are identical", string.Equals(WUServer, _wuStatusServer, StringComparison.OrdinalIgnoreCase), "WUServer and WUStatusServer must name the same server");
        }

        public void IsValidAddressStart(PropertyContainer property)
        {
            // Only the scheme prefix is checked; the rest of the address is not parsed.
            var valid = WUServer != null && (WUServer.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || WUServer.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
            SetYesNo(property, "WUServer starts with http:// or https://", valid, "WUServer must start with http:// or https://");
        }

        #endregion

        private static void SetYesNo(PropertyContainer property, string title, bool good, string badMessage)
        {
            property.Title = title;
            property.Value = good ? "Yes" : "No";
            SetState(property, good, badMessage);
        }

        /// <summary>
        /// Message is written only on a bad result, so a good result leaves whatever Message the
        /// container already had.
        /// </summary>
        private static void SetState(PropertyContainer property, bool good, string badMessage)
        {
            property.State = good ? States.Good : States.Bad;
            if (!good)
            {
                property.Message = badMessage;
            }
        }

        /// <summary>
        /// Only null is replaced. An empty string passes through and shows as empty.
        /// </summary>
        private static object FormatValue(object value)
        {
            return value ?? NotSet;
        }

        private static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            // The controller is disposed after one Status read, so the result is the status at the
            // moment of the call.
            using (var service = new ServiceController(serviceName))
            {
                return service.Status;
            }
        }

        private static int? ReadNumber(string keyName, string valueName)
        {
            // A REG_DWORD comes back as int. A REG_QWORD comes back as long and a REG_SZ "1" as
            // string, so both cast to null here and are reported as "Not set".
            return ReadPolicy(keyName, valueName) as int?;
        }

        private static string ReadString(string keyName, string valueName)
        {
            return ReadPolicy(keyName, valueName) as string;
        }

        private static object ReadPolicy(string keyName, string valueName)
        {
            // The key is opened read-only. A missing key gives null instead of an exception.
            using (var key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
