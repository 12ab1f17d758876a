namespace WSUSDiagAgent.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides support for auto complete behavior (and its extensions) on a text box.
    /// </summary>
    public interface IAutoCompleteDataProvider
    {
        /// <summary>
        /// Should return a list of items that match, somehow, the span of text in
        /// <paramref name="textPattern"/>. It is up to each implementation to decide how to do the matching.
        /// </summary>
        /// <param name="textPattern">The text to inspect for a current match.</param>
        /// <returns>A list of matching items for the <paramref name="textPattern"/>.</returns>
        IEnumerable<string> GetItems(string textPattern);

        /// <summary>
        /// Should handle adding the item to the underlying known
        /// items collection, but not to the user interface.
        /// </summary>
        /// <param name="item">Possibly new item (depends on implementation) that was selected
        /// (or entered) in a user interface.</param>
        void AddItem(string item);
    }
}
