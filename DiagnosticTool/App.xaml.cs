using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using SolarWinds.FreeTools.Logging;
using WSUSDiagAgent.Properties;
using WSUSDiagAgentLib;

namespace WSUSDiagAgent
{
    /// <summary>
    /// WPF entry class. It keeps one instance per session and lets a second launch bring the first
    /// window forward over IPC remoting.
    /// </summary>
    public class App : Application
    {
        #region Private Members

        /// <summary>
        /// Remote entry point used by a second instance of the application to reach
        /// the running instance.
        /// </summary>
        private class ArgPasser : MarshalByRefObject
        {
            /// <summary>
            /// This method is called as entry point when a second instance of the application
            /// is 'launched'. It will then show/unminimize the first window as needed.
            /// </summary>
            public void ActivateWindow()
            {
                // This runs on a remoting thread in the first instance, so all window work is
                // queued to the UI dispatcher below.
                if (Application.Current == null)
                {
                    // cannot act on null
                    return;
                }

                var dispatcher = Application.Current.Dispatcher;
                if (dispatcher == null)
                {
                    // can't do anything without a dispatcher
                    return;
                }

                var action = new Action(() =>
                {
                    {
                        var window = Application.Current.MainWindow;
                        if (Application.Current.MainWindow == null)
                        {
                            // if there is no main window for some reason...just go
                            return;
                        }

                        try
                        {
                            // Visibility and state are restored before Activate runs. If setting
                            // them fails, Activate is still called.
                            window.Visibility = Visibility.Visible;
                            window.WindowState = WindowState.Normal;
                        }
                        catch
                        {
                            // visibility set failed, oh well...at least we tried
                        }

                        window.Activate();
                    }
                });

                // BeginInvoke returns at once; the calling instance does not wait for the window
                // to be shown.
                dispatcher.BeginInvoke(action);
            }
        }

        private static IEnumerable<string> _pendingServers = Enumerable.Empty<string>();

        private static readonly object _lock = new object();

        /// <summary>
        /// Mutex used to keep the application in single instance mode per session.
        /// </summary>
        private Mutex _mutex;

        private bool _contentLoaded;

        /// <summary>
        /// Cached path of the default browser.
        /// </summary>
        private static string _activeBrowser = string.Empty;
        #endregion

        #region Properties
        public const string ApplicationName = "WSUSDiagAgent";
        public const string LongApplicationName = "Northwind® Diagnostic Tool for the WSUS Agent";
        #endregion

        #region Public Methods
        /// <summary>
        /// Static helper method to launch a diagnostic tool help file
        /// </summary>
        public static void LaunchHelp()
        {
            LaunchHelp(string.Empty);
        }

        /// <summary>
        /// Static helper method to launch a diagnostic tool help file
        /// </summary>
        /// <param name="landingAnchor">the intended landing point in the help file</param>
        public static void LaunchHelp(string landingAnchor)
        {
            string fullPathHelpFile = string.Empty;
            try
            {
                // An empty cache means no browser has been found yet. A failed lookup leaves it
                // empty, so the registry is read again on the next call.
                if (_activeBrowser == string.Empty)
                {
                    RegistryKey key = null;
                    try
                    {
                        key = Registry.ClassesRoot.OpenSubKey(@"\http\shell\open\command\");
                        if (key != null)
                        {
                            object command = key.GetValue(null);
                            if (command != null)
                            {
                                // Lowercased so the ".exe" checks below match regardless of case.
                                string browserPath = command.ToString().ToLowerInvariant().Trim();

                                //get rid of quotes from filesystem and registry paths
                                Logger.Log.DebugFormat("Browser string = '{0}'", browserPath);
                                browserPath = browserPath.Replace(@"""", "");
                                Logger.Log.DebugFormat("Browser string = '{0}'", browserPath);

                                if (!browserPath.EndsWith(".exe"))
                                {
                                    // Cuts any arguments after the executable, e.g.
                                    // c:\b\browser.exe -url %1 becomes c:\b\browser.exe. With no
                                    // ".exe" at all, LastIndexOf gives -1 and three characters
                                    // remain; these fail the ".exe" test below, so the shell opens
                                    // the help instead.
                                    browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                                }
                                Logger.Log.DebugFormat("Browser string = '{0}'", browserPath);

                                //Store here, so that we dont need to change it later.
                                _activeBrowser = browserPath;
                            }
                        }
                    }
                    catch (Exception lex)
                    {
                        Logger.Log.Error(lex.Message, lex);
                    }
                    finally
                    {
                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                }

                fullPathHelpFile = Path.GetDirectoryName(typeof(App).Assembly.Location);
                fullPathHelpFile = Path.Combine(fullPathHelpFile, "DiagnosticToolHelp.htm");
                fullPathHelpFile = "file:///" + fullPathHelpFile.Replace(@"\", "/");

                if (landingAnchor == null)
                {
                    landingAnchor = string.Empty;
                }
                landingAnchor = landingAnchor.Trim();
                // Normalizes the anchor, e.g. " setup " becomes "#setup". An empty anchor stays
                // empty, and the page then opens through the shell.
                if (landingAnchor.Length > 0 && !landingAnchor.StartsWith("#"))
                {
                    landingAnchor = "#" + landingAnchor;
                }

                //open to the target topic when a browser executable is known
                if (landingAnchor.Length > 0 &&
                    _activeBrowser.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    //The URL is passed as an argument of the browser executable, not as a filename to ShellExecute,
                    //so that the browser opens the URL and goes to the target topic within it.
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = "\"" + _activeBrowser + "\"",
                            Arguments = "\"" + fullPathHelpFile + landingAnchor + "\""
                        }
                    };
                    Logger.Log.DebugFormat("Filename='{0}', arguments='{1}'", process.StartInfo.FileName, process.StartInfo.Arguments);
                    process.Start();
                }
                else
                {
                    PerformLaunch(fullPathHelpFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex.Message, ex);

                //if something went wrong with displaying the topic specific help,
                //then attempt to display the landing page for it.
                if (fullPathHelpFile != null && fullPathHelpFile.Trim().Length > 0)
                {
                    PerformLaunch(fullPathHelpFile);
                }
            }
        }

        /// <summary>
        /// Just a wrapper around Process.Start (which could be changed to
        /// ProcessStartInfo if more control over how something is launched is needed).
        /// </summary>
        /// <param name="request">This can be a filname, a URL, or any target that
        /// requires automatic shell handling to launch.</param>
        public static void PerformLaunch(string request)
        {
            try
            {
                Process.Start(request);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex.Message, ex);
            }
        }

        public static void LaunchSolarWindsWebsite()
        {
            PerformLaunch("www.northwind.example");
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Returns the name of the mutex that is used to detect when an instance of
        /// the application is already running in the current session.
        /// </summary>
        /// <remarks>The name is sensitive to the session in which the process is running. Two
        /// instances in different sessions are allowed.</remarks>
        private static string MutexName
        {
            get
            {
                return "Local\\Northwind_WSUSDiagAgent_Mutex";
            }
        }

        /// <summary>
        /// Returns the name of a remoting channel that is used by a second instance to
        /// reach the instance that is currently running.
        /// </summary>
        /// <remarks>The name is sensitive to the session in which the process is running. Separate
        /// channels could exist for each instance running in each session.</remarks>
        private static string ChannelName
        {
            get
            {
                // Includes the session id, e.g. session 2 gives a name ending in _2_Channel, so
                // each session's instance listens on its own channel.
                return string.Format("Northwind_WSUSDiagAgent_{0}_Channel", Process.GetCurrentProcess().SessionId);
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Performs some per-launch processing and sets up the remote activation channel so that a second instance
        /// of the application can 'find' the original instance and bring its window to the front.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Logging is set up first so every later startup step, including a duplicate-instance
            // exit, can be logged.
            Logger.InitLogger();
            Logger.UpdateLevel(Settings.LoggingLevel);
            Logger.Log.Info("Application OnStartup started");

            // setup global unhandled exception management for both main and non-main threads

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            bool isNew = true;
            try
            {
                // The mutex is not initially owned; its existence alone marks a running instance.
                // The field keeps it referenced for the process lifetime. A failure to create it
                // is treated as another instance running.
                _mutex = new Mutex(false, MutexName, out isNew);
            }
            catch
            {
                isNew = false;
            }

            if (isNew == false)
            {
                // if we are here then a mutex is already open with this name so the running
                // instance is activated and this instance shuts down by calling Shutdown

                var exitTitle = string.Format("Only one instance of {0} per session is allowed.", LongApplicationName);
                try
                {
                    try
                    {
                        // GetObject only builds a proxy. The running instance is first contacted
                        // by ActivateWindow, so connection errors surface on that call.
                        var argPasser = Activator.GetObject(typeof(ArgPasser), string.Format("ipc://{0}/ArgPasser", ChannelName)) as ArgPasser;
                        argPasser.ActivateWindow();
                    }
                    catch (Exception)
                    {
                        // the running instance could not be reached, so just inform the user

                        MessageBox.Show(exitTitle, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                finally
                {
                    // Placed in finally so this instance shuts down even if the message box
                    // throws.
                    Shutdown();
                }

                // never call the base class OnStartup until we are really starting the app...can cause some UI surprises

                return;
            }

            // we are the original instance so let's setup remote activation so we can support the other ones that
            // may (not) appear and then start a background thread to update the XML file if needed

            var channel = new IpcChannel(ChannelName);
            // false: the channel is registered without requesting security for calls.
            ChannelServices.RegisterChannel(channel, false);
            // Singleton mode: one ArgPasser object in this process serves every activation
            // request.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ArgPasser), "ArgPasser", WellKnownObjectMode.Singleton);
            channel.StartListening(null);


            // WebUrl must be set before the thread starts, because LoadFile reads it from that
            // thread.
            XMLHelper.WebUrl = WSUSDiagAgent.Properties.AppSettings.Default.WebUrl;
            // A background thread does not keep the process alive when the main window closes.
            Thread t = new Thread(XMLHelper.UpdateFileIfNeeded) { IsBackground = true };
            t.Start();
            // call the base class AFTER everything else has been setup and we know that we do not
            // exit early

            base.OnStartup(e);
            Logger.Log.Info("Application OnStartup ended");
        }

        /// <summary>
        /// Handled is left unset, so after the dialog the exception still counts as unhandled by
        /// the dispatcher.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                ShowUnhandledException(e.Exception);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception. In that case ex is null and the dialog
            // shows "Unknown error.".
            Exception ex = e.ExceptionObject as Exception;
            ShowUnhandledException(ex);
            // IsTerminating means the process ends after this handler, so the user is told before
            // it closes.
            if (e.IsTerminating)
            {
                MessageBox.Show(string.Format("Northwind {0} has encountered an error and must close. We are sorry for the inconvenience.", ApplicationName), ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// After receiving an <c>Exception</c> object, this method handles what to do with it.  For now, a dialog 
        /// will be shown displaying a user-friendly message, along with the stack trace, to help expedite support issues.
        /// </summary>
        /// <param name="ex">
        /// The <c>Exception</c> object containing the problem found for this event.
        /// </param>
        private static void ShowUnhandledException(Exception ex)
        {
            ExceptionWindow.ShowExceptionDialog(ex);
        }
        #endregion

        /// <summary>
        /// The _contentLoaded guard makes repeated calls a no-op, so the XAML is loaded only once.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if(_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/DiagnosticTool;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// WPF requires the UI thread to be a single-threaded apartment.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            WSUSDiagAgent.App app = new WSUSDiagAgent.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
