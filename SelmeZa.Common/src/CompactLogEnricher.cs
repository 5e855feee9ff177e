using Serilog.Core;
using Serilog.Events;

namespace SelmeZa.Common;

/// <summary>
/// Adds compact level and short source-context helper properties to Serilog log events.
/// </summary>
public class CompactLogEnricher : ILogEventEnricher
{
    #region Public methods

    /// <summary>
    /// Adds compact helper properties to the supplied log event.
    /// </summary>
    /// <param name="logEvent">The log event to mutate.</param>
    /// <param name="propertyFactory">The factory used to create properties.</param>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Information events get no tag. The trailing space belongs to the value because the file
        // template puts no separator between LevelTag, ShortContext and Message.
        var levelTag = logEvent.Level == LogEventLevel.Information ? string.Empty : $"[{GetLevelAbbreviation(logEvent.Level)}] ";
        // A LevelTag property already present on the event is kept.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("LevelTag", levelTag));

        // Only a string scalar SourceContext produces a context tag. Events without one get
        // nothing.
        var shortContext = logEvent.Properties.TryGetValue("SourceContext", out var sourceContext) && sourceContext is ScalarValue
        {
            Value: string sourceTypeName
        }
            ? $"[{GetShortTypeName(sourceTypeName)}] "
            : string.Empty;
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ShortContext", shortContext));
    }

    /// <summary>
    /// Maps log levels to compact three-letter tags.
    /// </summary>
    /// <param name="level">The log level.</param>
    /// <returns>The abbreviated log level tag.</returns>
    private static string GetLevelAbbreviation(LogEventLevel level)
    {
        return level switch
        {
            LogEventLevel.Verbose => "VRB",
            LogEventLevel.Debug => "DBG",
            LogEventLevel.Information => "INF",
            LogEventLevel.Warning => "WRN",
            LogEventLevel.Error => "ERR",
            LogEventLevel.Fatal => "FTL",
            _ => level.ToString().ToUpperInvariant()
        };
    }

    /// <summary>
    /// Trims the namespace from a fully qualified type name and keeps the short type name.
    /// </summary>
    /// <param name="typeName">The fully qualified type name.</param>
    /// <returns>The short type name.</returns>
    private static string GetShortTypeName(string typeName)
    {
        // Generic names are cut at '<' first, so dots inside type arguments are ignored.
        // "A.B.C<D.E>" gives "C<D.E>", "A.B.C" gives "C", and a name without dots is kept whole.
        var trimStart = typeName.IndexOf('<');
        var startIndex = trimStart < 0 ? typeName.LastIndexOf('.') : typeName.LastIndexOf('.', trimStart);
        return typeName[(startIndex + 1) ..];
    }
    #endregion
}
