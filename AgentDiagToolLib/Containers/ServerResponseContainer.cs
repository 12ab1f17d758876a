using WSUSDiagAgentLib;

namespace AgentDiagToolLib.Containers
{
    /// <summary>
    /// The answer of the WSUS server to a file request; reads as the description of its error code.
    /// </summary>
    public class ServerResponseContainer
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            // ErrorCode is either an HTTP status or a Codes value. ErrorMessage is not part of
            // this text.
            return XMLHelper.GetCodeDescription(ErrorCode);
        }
    }
}
