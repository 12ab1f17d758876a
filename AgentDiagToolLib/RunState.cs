namespace WSUSDiagAgentLib
{
    /// <summary>
    /// FilesAvailable checks this before each file. Any state other than Running stops the loop,
    /// and Canceled also sets the step message.
    /// </summary>
    public enum RunState
    {
        Running,
        Canceled,
        Finished
    }
}
