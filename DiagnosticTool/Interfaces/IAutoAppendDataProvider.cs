namespace WSUSDiagAgent.Interfaces
{
    /// <summary>
    /// Provides support for auto append on a text box that has auto completion.
    /// </summary>
    public interface IAutoAppendDataProvider
    {
        /// <summary>
        /// Provides the append text and the text should be
        /// entire item, not just the append part.
        /// </summary>
        /// <param name="textPattern">Text entered so far in the text box.</param>
        /// <param name="firstMatch">First match for the current text.</param>
        /// <returns>The part of the text that needs to be appended to the current text.</returns>
        string GetAppendText(string textPattern, string firstMatch);
    }
}
