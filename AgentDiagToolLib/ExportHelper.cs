/*
 * Writes the diagnostic results held by a Controller to a text report. ExportToTxt writes a
 * two-line header. Then, for each group selected in the ExportStepTypes flags, it writes a heading
 * from GetReadableStepString followed by one aligned line per property from
 * GetReadablePropertyString. A failure is returned as false with the exception message rather than
 * thrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using WSUSDiagAgentLib.Containers;
using SolarWinds.FreeTools.Logging;

namespace WSUSDiagAgentLib
{
    public class ExportHelper
    {
        public static bool ExportToTxt(string filename, string appName, Controller controller, ExportStepTypes columns, out string message)
        {
            message = string.Empty;
            // Declared outside try so the finally block can close the writer even when a later
            // write throws.
            StreamWriter   sw = null;
            var            result = false;
            try
            {

                // true makes the writer emit a UTF-8 byte order mark; the false passed to
                // StreamWriter overwrites an existing file instead of appending.
                var encoding = new UTF8Encoding(true);
                sw = new StreamWriter(filename, false, encoding);
                sw.WriteLine(string.Format("# {0}", appName));
                // Only the date is written, in the current culture's short date pattern.
                sw.WriteLine(string.Format("# {0}", DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)));

                // Groups are tested as bit flags, so any combination can be exported; selected
                // groups are written in machine, configuration, connectivity order.
                if ((columns & ExportStepTypes.MachineStatus) == ExportStepTypes.MachineStatus)
                {
                    var container = controller.MachineStates;
                    sw.WriteLine(GetReadableStepString(container));
                    foreach (PropertyContainer prop in container.Properties)
                    {
                        sw.WriteLine(GetReadablePropertyString(prop));
                    }
                }

                if ((columns & ExportStepTypes.ConfigurationStatus) == ExportStepTypes.ConfigurationStatus)
                {
                    var container = controller.ConfigurationStates;
                    sw.WriteLine(GetReadableStepString(container));
                    foreach (PropertyContainer prop in container.Properties)
                    {
                        sw.WriteLine(GetReadablePropertyString(prop));
                    }
                }
                if ((columns & ExportStepTypes.ConectivityStatus) == ExportStepTypes.ConectivityStatus)
                {
                    var container = controller.ServerFilesStates;
                    sw.WriteLine(GetReadableStepString(container));
                    foreach (PropertyContainer prop in container.Properties)
                    {
                        sw.WriteLine(GetReadablePropertyString(prop));
                    }
                }
                result = true;
                Logger.Log.DebugFormat("Date exported succesfully to {0}", filename);
            }
            catch (Exception ex)
            {
                // If the file cannot be created, sw stays null, nothing is written, and message
                // carries the reason.
                message = ex.Message;
                Logger.Log.Error("Exporting process faled", ex);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
            return result;
        }

        public static string GetReadablePropertyString(PropertyContainer prop)
        {
            // Titles are padded with spaces to 50 characters so values line up. A 10-character
            // title gets 40 spaces; a title of 50 or more characters gets none, because the loop
            // then runs zero times.
            const int indent = 50;
            var messsage = string.Empty;
            // Message may be any object, and its ToString text appears in parentheses; with no
            // message the line ends in a single trailing space.
            if (prop.Message != null)
            {
                messsage = string.Format("({0})", prop.Message);
            }
            var emptyNeeded = indent - prop.Title.Length;
            var emptyString = new StringBuilder();
            for (int i = 0; i < emptyNeeded; i++)
            {
                emptyString.Append(' ');
            }
            return string.Format("  {0}:{1}{2} {3}", prop.Title, emptyString, prop.Value, messsage);
        }

        public static string GetReadableStepString(StepPropertiesContainer step)
        {
            // Produces, for example, "Machine state -- Canceled", or the bare title when no
            // message was set.
            if (step.Message != null)
            {
                return string.Format("{0} -- {1}", step.Title, step.Message);
            }
            return step.Title;
        }
    }
}
