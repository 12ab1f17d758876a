namespace WSUSDiagAgentLib
{
    /// <summary>
    /// Error codes of the connectivity check that are not HTTP status codes; keys of the descriptions file.
    /// </summary>
    public enum Codes
    {
        /// <summary>
        /// Zero means no known code; these values stay clear of HTTP status codes.
        /// </summary>
        Timeout = 1,
        InvalidURL = 2,
        CannotConnect = 3,
        NameNotResolved = 4,
        Closed = 5
    }
}
