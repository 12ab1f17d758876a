/*
 * Probes a fixed list of server URLs and records one result per URL in the StepPropertiesContainer
 * passed in. For each template it builds a URL from the server address. The web service endpoint
 * is called through its client; the other URLs get a plain web request. The outcome becomes a Good
 * or Bad PropertyContainer, with a ServerResponseContainer carrying the error code. A 404 triggers
 * one retry on port 8530. The controller's State is read before each URL so a cancel stops
 * probing, and the callback is invoked after each recorded result.
 */
using System;
using System.Net;
using WSUSDiagAgentLib;
using WSUSDiagAgentLib.Containers;
using WSUSDiagAgentLib.WsusServiceClient;
using SolarWinds.FreeTools.Logging;
using AgentDiagToolLib.Containers;

namespace AgentDiagToolLib
{
    public class ServerConnectivityChecker
    {
        /// <summary>
        /// Placed at the start of every URL, so it must include the scheme; it is trimmed for the
        /// first attempt but not for the port 8530 retry.
        /// </summary>
        private readonly string _serverAddress;

        private bool _useProxy;
        private WebProxy _proxy;
        public bool Canceled = false;

        public ServerConnectivityChecker(string serverAddress, bool useProxy, WebProxy proxy)
        {
            _serverAddress= serverAddress;
            _useProxy = useProxy;
            _proxy = proxy;
        }

        /// <summary>
        /// Templates whose {0} is replaced by the server address. The same template formatted with
        /// an empty string and stripped of its leading slash becomes the result title, e.g.
        /// "selfupdate/iuident.cab".
        /// </summary>
        readonly string[] _files =
                           new[]
                           {
                               "{0}/clientwebservice/client.asmx",           
                               "{0}/simpleauthwebservice/simpleauth.asmx",    
                               "{0}/content",                               
                               "{0}/selfupdate/iuident.cab",                 
                               "{0}/iuident.cab"                          
                           };

        public void FilesAvailable(Action<Steps, RunState> callback, StepPropertiesContainer filesState, Controller controller)
        {
            // Declared outside the loop, so webResponse still refers to an earlier response when a
            // later request fails before assignment; the finally block closes whatever it holds.
            WebRequest webRequest = null;
            HttpWebResponse webResponse = null;

            string url = string.Empty;
            string title = string.Empty;

            foreach (var item in _files)
            {
                bool doTry = true;
                // count and doTry limit each URL to two passes: count drops to 1 on the first pass
                // and to 0 on the second, which forces doTry false. doTry is normally cleared just
                // before the request, so a second pass happens only when a 404 sets it again or an
                // exception is thrown before that point.
                var count = 2;
                // Checked once per URL, not between retries. Any state other than Running stops
                // probing; only Canceled also writes a message.
                if (controller.State != RunState.Running)
                {
                    if (controller.State == RunState.Canceled)
                    {
                        controller.ServerFilesStates.Message = "Canceled";
                    }
                    break;
                }
                url = string.Format(item, _serverAddress.Trim());
                title = string.Format(item, string.Empty).TrimStart('/');
                while (doTry)
                {
                    count--;
                    if (count == 0)
                    {
                        doTry = false;
                    }
                    try
                    {
                        // The web service endpoint is tested by calling GetConfig through the
                        // client. Returning without an exception counts as OK; any failure falls
                        // to the catch blocks.
                        if (url.Contains("client.asmx"))
                        {
                            var client = new Client { Url = url };
                            doTry = false;
                          
                            client.Timeout = 45000;
                            client.GetConfig("HttpGet");

                            var propertyContainer = new PropertyContainer(title) { Value = "OK", State = States.Good };
                            filesState.Add(propertyContainer);
                        }
                        else
                        {
                            // Other URLs use a plain request sent with the process's default
                            // credentials. The proxy is set only when useProxy is true; otherwise
                            // the request keeps its default proxy.
                            webRequest = WebRequest.Create(url);

                            if (_useProxy)
                            {
                                webRequest.Proxy = _proxy;
                            }
                            // 45000 ms, the same timeout as the client call.
                            webRequest.Timeout = 45000;
                     
                            webRequest.Credentials = CredentialCache.DefaultCredentials;

                            doTry = false;
                            
                            // HttpWebRequest throws WebException for 4xx and 5xx statuses, so only
                            // statuses that do not throw reach the lines below; any of these other
                            // than 200 is recorded as Bad with its code.
                            webResponse = (HttpWebResponse)webRequest.GetResponse();
                            
                            var response = webResponse.StatusCode;
                            var errorContainer = new ServerResponseContainer { ErrorCode = (int)response };
                            webResponse.Close();
                            var propertyContainer = new PropertyContainer(title) { Value = response, Message = response == HttpStatusCode.OK ? null : errorContainer, State = response == HttpStatusCode.OK ? States.Good : States.Bad };
                            if (propertyContainer.State == States.Bad)
                            {
                                filesState.State = States.Bad;
                            }
                            filesState.Add(propertyContainer);
                        }
                        callback(Steps.ServerCheck, RunState.Running);
                    }
                    catch (WebException ex)
                    {
                        // ex.Response is null when no HTTP response arrived, as with connection or
                        // name resolution failures.
                        var badResponse = (HttpWebResponse)ex.Response;
                        // An error response whose URI equals the proxy address came from the
                        // proxy. It is recorded as a proxy authentication failure, while ErrorCode
                        // keeps the real status.
                        if (badResponse != null && _useProxy && badResponse.ResponseUri.ToString().Equals(_proxy.Address.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            var errorContainer = new ServerResponseContainer { ErrorCode = (int)badResponse.StatusCode, ErrorMessage = ex.Message};
                            var propertyContainer = new PropertyContainer(title) { Value = string.Format("Error: {0}", HttpStatusCode.ProxyAuthenticationRequired), Message = errorContainer, State = States.Bad };
                            // doTry is still true only on a first pass that will be retried, so
                            // results are added only on the final pass.
                            if (!doTry)
                            {
                                filesState.State = States.Bad;
                                filesState.Add(propertyContainer);                                
                                callback(Steps.ServerCheck, RunState.Running);
                            }
                        }
                        else if (ex.Status != WebExceptionStatus.ProxyNameResolutionFailure && ex.Status != WebExceptionStatus.ConnectFailure && ex.Status != WebExceptionStatus.NameResolutionFailure && badResponse != null)
                        {
                            if (badResponse.StatusCode == HttpStatusCode.NotFound && !url.Contains(":8530"))
                            {
                                doTry = true;
                                url = string.Format(item, (_serverAddress + ":8530"));
                            }
                            var errorContainer = new ServerResponseContainer { ErrorCode = (int)badResponse.StatusCode, ErrorMessage = ex.Message };
                            var propertyContainer = new PropertyContainer(title) { Value = string.Format("Error: {0}", badResponse.StatusCode), Message = errorContainer, State = States.Bad };
                            if (!doTry)
                            {
                                filesState.State = States.Bad;
                                filesState.Add(propertyContainer);
                                callback(Steps.ServerCheck, RunState.Running);
                            }
                        }
                        else
                        {
                            // Failures without a usable response are mapped to Codes values; a
                            // status not listed below keeps error code 0.
                            var errorCode = 0;
                            var additionalInfo = string.Empty;

                            // A ReceiveFailure replaces the result value with a fixed text and
                            // sets a fixed group message; every other status copies the exception
                            // text into the group message.
                            if (ex.Status == WebExceptionStatus.ReceiveFailure)
                            {
                                additionalInfo = "Cannot establish connection to WSUS";
                                filesState.Message = "The connection was closed";
                                errorCode = (int)Codes.Closed;
                            }
                            else
                            {
                                filesState.Message = ex.Message;
                            }

                            if (ex.Status == WebExceptionStatus.ConnectFailure)
                            {
                                errorCode = (int)Codes.CannotConnect;
                            }
                            if (ex.Status == WebExceptionStatus.NameResolutionFailure)
                            {
                                errorCode = (int)Codes.NameNotResolved;
                            }
                            if (ex.Status == WebExceptionStatus.Timeout)
                            {
                                errorCode = (int)Codes.Timeout;
                            }

                            var errorContainer = new ServerResponseContainer { ErrorCode = errorCode, ErrorMessage = ex.Message };
                            // A proxy name resolution failure is reported under the 407 status
                            // code.
                            if (ex.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                            {
                                errorContainer.ErrorCode = (int)HttpStatusCode.ProxyAuthenticationRequired;
                            }
                            var propertyContainer = new PropertyContainer(title) { Value = string.IsNullOrEmpty(additionalInfo) ? string.Format("Error: {0}", ex.Status) : additionalInfo, Message = errorContainer, State = States.Bad };
                            // In this branch and the general catch, the group is marked Bad even
                            // on a pass that will be retried.
                            filesState.State = States.Bad;
                            if (!doTry)
                            {
                                filesState.Add(propertyContainer);
                                callback(Steps.ServerCheck, RunState.Running);
                            }
                        }
                        if (badResponse != null)
                        {
                            badResponse.Close();
                        }
                        Logger.Log.Error(ex);
                    }
                    catch (Exception ex)
                    {
                        var errorCode = 0;
                        // A UriFormatException, e.g. from WebRequest.Create given a malformed
                        // address, maps to InvalidURL; other exceptions get code 0. Because this
                        // is thrown before doTry is cleared, the URL is tried a second time, and
                        // only that second result is recorded.
                        if (ex is UriFormatException)
                        {
                            errorCode = (int)Codes.InvalidURL;
                        }
                        var errorContainer = new ServerResponseContainer { ErrorMessage = ex.Message, ErrorCode = errorCode };
                        var propertyContainer = new PropertyContainer(title) { Value = string.Format("Error:{0}", ex.Message), Message = errorContainer, State = States.Bad };
                        filesState.State = States.Bad;
                        if (!doTry)
                        {
                            filesState.Add(propertyContainer);
                            callback(Steps.ServerCheck, RunState.Running);
                        }
                        Logger.Log.Error(ex);
                    }
                    finally
                    {
                        if (webResponse != null)
                        {
                            webResponse.Close();
                        }
                    }
                }
            }
        }
    }
}
