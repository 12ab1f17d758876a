namespace WSUSDiagAgentLib.Containers
{
    /// <summary>
    /// One result of a step: what was checked, what was found and whether it is good.
    /// </summary>
    public class PropertyContainer
    {
        /// <summary>
        /// This leaves Title null, and the export needs a title to measure its padding.
        /// </summary>
        public PropertyContainer()
        {
        }

        public PropertyContainer(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Typed object so that it can hold a ServerResponseContainer, whose ToString supplies the
        /// text.
        /// </summary>
        public object Message { get; set; }
        public States State { get; set; }
    }
}
