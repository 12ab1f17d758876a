namespace WSUSDiagAgentLib.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));
        
        public static AppSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The WSUS server address is not a valid URL. Check the WUServer value of the Windows Update policy.")]
        public string InvalidURLText {
            get {
                return ((string)(this["InvalidURLText"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cannot connect to the WSUS server. Check that the server is running and that no firewall blocks its port.")]
        public string CannotConnect {
            get {
                return ((string)(this["CannotConnect"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The WSUS server name cannot be resolved. Check the server name and the DNS settings.")]
        public string NameNotResolved {
            get {
                return ((string)(this["NameNotResolved"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The WSUS server did not answer in time. Check the network connection and the load of the server.")]
        public string Timeout {
            get {
                return ((string)(this["Timeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The WSUS server refused the request as unauthorized. Check the authentication settings of the WSUS web site.")]
        public string Error401 {
            get {
                return ((string)(this["Error401"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Access to the file is forbidden. Check the permissions of the WSUS virtual directories.")]
        public string Error403 {
            get {
                return ((string)(this["Error403"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The file was not found on the WSUS server. Check that WSUS is installed and that its virtual directories exist.")]
        public string Error404 {
            get {
                return ((string)(this["Error404"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The proxy server requires authentication. Check the proxy user name and password.")]
        public string Error407 {
            get {
                return ((string)(this["Error407"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The WSUS server had an internal error. Check the event log of the server and its web services.")]
        public string Error500 {
            get {
                return ((string)(this["Error500"]));
            }
        }
    }
}
