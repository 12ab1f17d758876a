// WSUS stand-in: a plain stand-in for a WSUS server, for trying and testing the diagnostic tool where
// there is none. It answers GetConfig of the client web service, and serves the files that the tool
// asks for from a folder; it does nothing else that a WSUS server does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace WsusServer
{
    public class WsusStandIn : IDisposable
    {
        private const string ServiceNamespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly DateTime _started = DateTime.UtcNow;

        public WsusStandIn(int port, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                // the listener was stopped
                return;
            }
            try
            {
                Answer(context);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Console.Error.WriteLine(ex.Message);
            }
            Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
            context.Response.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST" && path.Equals("/ClientWebService/client.asmx", StringComparison.OrdinalIgnoreCase))
            {
                AnswerGetConfig(context);
                return;
            }
            var file = context.Request.HttpMethod == "GET" ? FindFile(path) : null;
            if (file == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            Write(context.Response, "application/octet-stream", File.ReadAllBytes(file));
        }

        private void AnswerGetConfig(HttpListenerContext context)
        {
            var request = new XmlDocument();
            request.Load(context.Request.InputStream);
            // Any other operation gets a bare status 500 with no body here, where the ASP.NET web
            // service of a WSUS server answers with a SOAP fault.
            if (request.GetElementsByTagName("GetConfig", ServiceNamespace).Count == 0)
            {
                context.Response.StatusCode = 500;
                return;
            }
            var answer = string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<GetConfigResponse xmlns=\"{0}\"><GetConfigResult><LastChange>{1}</LastChange></GetConfigResult></GetConfigResponse></soap:Body></soap:Envelope>",
                ServiceNamespace, XmlConvert.ToString(_started, XmlDateTimeSerializationMode.Utc));
            Write(context.Response, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(answer));
        }

        /// <summary>
        /// The file of the folder at the path, matched without regard to case as on IIS; null when there is none.
        /// </summary>
        private string FindFile(string path)
        {
            var current = _folder;
            foreach (var part in Uri.UnescapeDataString(path).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = Directory.Exists(current) ? Directory.GetFileSystemEntries(current).FirstOrDefault(entry => Path.GetFileName(entry).Equals(part, StringComparison.OrdinalIgnoreCase)) : null;
                if (current == null)
                {
                    return null;
                }
            }
            return File.Exists(current) ? current : null;
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
