/*
 * Sets up log4net for the tool by putting a rolling file appender on the root logger, and maps a
 * stored trace level onto the root level. InitLogger must run before anything written through Log
 * reaches a file. It returns at once when the repository is already configured, so a second call
 * does not add a second appender. UpdateLevel can run at any time afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace SolarWinds.FreeTools.Logging
{
    /// <summary>
    /// The log of the diagnostic tool: a log file per program, beside the error descriptions file.
    /// </summary>
    public static class Logger
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(Logger));

        public static void InitLogger()
        {
            // The cast holds for log4net's default repository type, Hierarchy.
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            if (hierarchy.Configured)
            {
                return;
            }
            var layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
            layout.ActivateOptions();
            // The file is named after the running program, so "Tool.exe" writes "Tool.log" and
            // each program keeps its own log. The file rolls at 5 MB and keeps 3 backups, which
            // gives at most four files of about 20 MB in total.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "DiagnosticTool", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log"),
                AppendToFile = true,
                MaxSizeRollBackups = 3,
                MaximumFileSize = "5MB",
                Layout = layout
            };
            // log4net applies appender properties only when ActivateOptions runs. Without it, the
            // file would not be opened with these settings.
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.Info;
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Sets the level of the log.
        /// </summary>
        /// <param name="level">a <see cref="TraceLevel"/> value</param>
        public static void UpdateLevel(int level)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // Verbose and any number outside the enum fall through to All. For example, a stored
            // level of 3 gives Info, and 4 gives All.
            switch ((TraceLevel)level)
            {
                case TraceLevel.Off:
                    hierarchy.Root.Level = Level.Off;
                    break;
                case TraceLevel.Error:
                    hierarchy.Root.Level = Level.Error;
                    break;
                case TraceLevel.Warning:
                    hierarchy.Root.Level = Level.Warn;
                    break;
                case TraceLevel.Info:
                    hierarchy.Root.Level = Level.Info;
                    break;
                default:
                    hierarchy.Root.Level = Level.All;
                    break;
            }
            // Raises the repository's change event so that its listeners see the new root level.
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }
    }
}
