using System.Collections.Generic;

namespace SelmeZa.Common.Models
{
    /// <summary>
    /// Represents an event with a name and associated properties.
    /// </summary>
    public record TelemetryEvent
    {
        /// <summary>
        /// Gets or sets the event name.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets or sets the event properties.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEvent"/> class with the specified event name and optional properties.
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="properties">The optional dictionary of properties associated with the event.</param>
        public TelemetryEvent(string eventName, Dictionary<string, string> properties = null)
        {
            // The passed dictionary is stored as a reference, not copied, so later changes by the
            // caller show up here.
            this.EventName = eventName;
            // Properties is non-null after construction, although the public setter can still
            // assign null.
            this.Properties = properties ?? new Dictionary<string, string>();
        }
    }

}
