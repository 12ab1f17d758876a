/*
 * Groups the results of one diagnostic step under a title, together with the step's own state and
 * message. Add appends results in call order to a list that the constructor creates, so Properties
 * is never null.
 */
using System.Collections.Generic;

namespace WSUSDiagAgentLib.Containers
{
    /// <summary>
    /// The results of one step of the diagnostic.
    /// </summary>
    public class StepPropertiesContainer
    {
        public StepPropertiesContainer(string title)
        {
            Title = title;
            Properties = new List<PropertyContainer>();
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public States State { get; set; }
        public List<PropertyContainer> Properties { get; private set; }

        public void Add(PropertyContainer property)
        {
            Properties.Add(property);
        }
    }
}
