namespace WSUSDiagAgentLib
{
    /// <summary>
    /// Passed to the callback to tell which step a new result belongs to.
    /// </summary>
    public enum Steps
    {
        None,
        MachineCheck,
        ConfingCheck,
        ServerCheck
    }
}
