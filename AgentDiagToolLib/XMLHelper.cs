/*
 * Maintains a local XML file that maps numeric result codes to text descriptions, and answers
 * lookups from it. GetCodeDescription creates the file from application settings when it is
 * absent, parses it into the static CodeValues dictionary and returns the entry for a code. On any
 * failure it falls back to a fixed text. UpdateFileIfNeeded downloads WebUrl over the file when it
 * is a day old or the last download failed. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using SolarWinds.FreeTools.Logging;
using Properties = WSUSDiagAgentLib.Properties;

namespace WSUSDiagAgentLib
{
    public class XMLHelper
    {
        /// <summary>
        /// Starts true so the first UpdateFileIfNeeded decides by file age alone; a failed download
        /// sets it false to force another attempt.
        /// </summary>
        private static bool _successfulyLoaded = true;
        /// <summary>
        /// Set from the file's last write time at type initialisation, and to the current time
        /// after each successful download.
        /// </summary>
        public static DateTime LastUpdatedDate { get; set; }
        public static WebProxy Proxy { get; set; }
        public static Dictionary<int, string> CodeValues = new Dictionary<int, string>();
        public static string WebUrl { get; set; }
        /// <summary>
        /// Set after the first successful parse and never cleared, so later calls reuse CodeValues
        /// even after LoadFile writes a new file.
        /// </summary>
        private static bool _loaded = false;

        static XMLHelper()
        {
            try
            {
                // FileInfo does not throw for a missing file; LastWriteTime is then a far-past
                // value, so the first UpdateFileIfNeeded treats the file as more than a day old.
                FileInfo info = new FileInfo(FilePath);
                LastUpdatedDate = info.LastWriteTime;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        public static void GenerateDefaultFile()
        {
            // Four keys are Codes values and five are HTTP status codes; the descriptions come
            // from application settings.
            var codes = new Dictionary<int, string>();
            codes.Add((int)Codes.InvalidURL, Properties.AppSettings.Default.InvalidURLText);
            codes.Add((int)Codes.CannotConnect, Properties.AppSettings.Default.CannotConnect);
            codes.Add((int)Codes.NameNotResolved, Properties.AppSettings.Default.NameNotResolved);
            codes.Add((int)Codes.Timeout, Properties.AppSettings.Default.Timeout);
            codes.Add(401, Properties.AppSettings.Default.Error401);
            codes.Add(403, Properties.AppSettings.Default.Error403);
            codes.Add(404, Properties.AppSettings.Default.Error404);
            codes.Add(407, Properties.AppSettings.Default.Error407);
            codes.Add(500, Properties.AppSettings.Default.Error500);
            try
            {
                XmlDocument descriptions = new XmlDocument();
                XmlNode root;
                XmlDeclaration dec = descriptions.CreateXmlDeclaration("1.0", "utf-8", null);
                root = descriptions.CreateElement("CodeValues");
                descriptions.InsertBefore(dec, descriptions.DocumentElement);
                descriptions.AppendChild(root);

                foreach (KeyValuePair<int, string> code in codes)
                {
                    var el = descriptions.CreateElement("Code");
                    el.SetAttribute("Key", code.Key.ToString());
                    el.SetAttribute("Description", code.Value);
                    root.AppendChild(el);
                    
                    // el is already a child of root, which is DocumentElement, so PrependChild
                    // moves it to the front; the saved file lists the codes in reverse order of
                    // insertion.
                    descriptions.DocumentElement.PrependChild(el);
                }

                // If the folder is missing or not writable, the exception is only logged; lookups
                // then find no file and return the fallback text.
                descriptions.Save(FilePath);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
            
        }

        public static string GetCodeDescription(int code)
        {
            try
            {
                if (!DescriptionFileExists) 
                {
                    GenerateDefaultFile();
                }

                // Parses the file on the first call, or again whenever CodeValues is empty.
                if (CodeValues == null || CodeValues.Count == 0 || !_loaded)
                {
                    LoadDescription();
                }

                if (DescriptionFileExists && CodeValues != null && CodeValues.Count > 0)
                {
                    // An unknown code throws KeyNotFoundException, which the catch turns into the
                    // fallback text.
                    return CodeValues[code];
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
            return "Error description is unavailable";
        }

        static public string FilePath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor\\DiagnosticTool\\description.xml");
                return path;
            }
        }

        static public bool DescriptionFileExists
        {
            get
            {
                return File.Exists(FilePath);
            }
        }

        private static void LoadDescription()
        {
            if (DescriptionFileExists)
            {
                try
                {
                    // CodeValues is replaced before parsing, so a failed parse leaves it empty or
                    // partly filled, with _loaded unchanged.
                    CodeValues = new Dictionary<int, string>();

                    XmlDocument descriptions = new XmlDocument();
                    // A null resolver stops the parser from fetching external resources that the
                    // file references.
                    descriptions.XmlResolver = null;
                    XmlNode root = null;

                    using (StreamReader reader = new StreamReader(FilePath))
                    {
                        descriptions.LoadXml(reader.ReadToEnd());
                    }

                    root = descriptions.SelectSingleNode("CodeValues");

                    XmlNodeList children = root.ChildNodes;

                    foreach (XmlNode item in children)
                    {
                        // Each child needs an integer Key attribute and a Description attribute; a
                        // missing attribute, a non-numeric key or a repeated key aborts the whole
                        // load.
                        CodeValues.Add(Convert.ToInt32(item.Attributes["Key"].Value), item.Attributes["Description"].Value);
                    }
                    _loaded = true;
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(ex);

                    // The caught exception is logged, then replaced with a generic one, so
                    // GetCodeDescription only sees a failure and returns its fallback text.
                    throw new Exception("Error while loading descriptions");
                }

            }
        }

        public static void LoadFile()
        {
            try
            {
                // Uses Proxy when it is set, otherwise the system default proxy.
                using (var webClient = new WebClient { Proxy = Proxy ?? WebRequest.DefaultWebProxy })
                {
                    // A null or malformed WebUrl throws here and is handled like a failed
                    // download.
                    byte[] result = webClient.DownloadData(new Uri(WebUrl));
                    if (result != null)
                    {
                        // Overwrites any existing file with the downloaded bytes as they are.
                        System.IO.File.WriteAllBytes(FilePath, result);
                    }
                }
                _successfulyLoaded = true;
                LastUpdatedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                _successfulyLoaded = false;
                Logger.Log.Error(ex);
            }  
        }

        public static void UpdateFileIfNeeded()
        {
            // Example: a last update 30 hours ago gives TotalDays 1.25, so the file is downloaded;
            // 20 hours gives about 0.83, and nothing happens unless the previous download failed.
            if (((DateTime.Now - LastUpdatedDate).TotalDays >= 1) || (!_successfulyLoaded))
            {
                LoadFile();
            }
        }
    }
}
