using System;
using System.Xml.Serialization;

namespace WSUSDiagAgentLib.WsusServiceClient
{
    /// <summary>
    /// The configuration that the client web service answers to GetConfig.
    /// </summary>
    [XmlType(Namespace = Client.ServiceNamespace)]
    public class Config
    {
        /// <summary>
        /// Only this element is mapped; XmlSerializer ignores the other elements of the answer.
        /// </summary>
        public DateTime LastChange { get; set; }
    }
}
