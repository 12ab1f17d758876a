/*
 * The outcome of a check or step. Good is zero, so new results default to Good.
 */
namespace WSUSDiagAgentLib.Containers
{
    public enum States
    {
        Good,
        Bad
    }
}
