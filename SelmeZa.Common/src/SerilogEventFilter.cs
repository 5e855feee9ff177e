using Serilog.Core;
using Serilog.Events;

namespace SelmeZa.Common;

/// <summary>
/// Filters out noisy vendor-prefixed log events by source context.
/// </summary>
public class SerilogEventFilter : ILogEventFilter
{
    #region Private fields

    /// <summary>
    /// Named events to ignore in Serilog sinks.
    /// </summary>
    private readonly List<string> __FilteredEvents = ["Microsoft.EntityFrameworkCore", "Microsoft.Extensions.Localization.ResourceManagerStringLocalizer"];
    #endregion
    #region Public methods

    /// <inheritdoc />
    /// <summary>
    /// Determines whether a log event should be delivered.
    /// </summary>
    /// <param name="logEvent">The log event to filter.</param>
    /// <returns><c>true</c> when the event should be written; otherwise <c>false</c>.</returns>
    public bool IsEnabled(LogEvent logEvent) =>
        !logEvent.Properties.TryGetValue("SourceContext", out var sourceContext) ||
        __FilteredEvents.TrueForAll(x => !sourceContext.ToString().Contains(x));
    #endregion
}
