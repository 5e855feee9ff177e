using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common;

/// <summary>
/// Provides configuration helper methods for Serilog logging in the SelmeZa application.
/// </summary>
public class SerilogConfiguration
{
    #region Public methods

    /// <summary>
    /// Creates a configured Serilog logger for the specified client type.
    /// </summary>
    /// <param name="directoriesService">The directories service that provides the log output path.</param>
    /// <param name="clientType">The client type used to separate log files per client.</param>
    /// <returns>The configured Serilog logger, or <see langword="null" /> if logger creation fails.</returns>
    public static Logger GetSerilogLogger(IDirectoriesService directoriesService, ClientType clientType)
    {
        try
        {
            // Define the log file path and template
            const string defaultOutputTemplate = @"[{Level:u3}] {SourceContext}{NewLine}      {Message:lj}{NewLine}{Exception}";
            // One file per client type. The rolling sink inserts the day's stamp after the
            // trailing '-'.
            var logFile = Path.Combine(directoriesService.GetLogDirectoryPath(), $"{Enum.GetName(typeof(ClientType), clientType)}-.log");
            // shared: true lets several processes write to the same daily file. At most 15 files
            // are kept per client type. LevelTag and ShortContext in the file template come only
            // from CompactLogEnricher. The filter applies to both sinks.
            var logger = new LoggerConfiguration()
                .WriteTo.File(
                    // Write logs to SelmeZa logs directory
                    logFile,
                    LogEventLevel.Verbose,
                    // Log format
                    "[{Timestamp:HH:mm:ss.fff}] {LevelTag:l}{ShortContext:l}{Message}{NewLine}{Exception}",
                    shared: true,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 15
                )
                .WriteTo.Debug(
                    // Debug output via Serilog
                    outputTemplate: defaultOutputTemplate
                )
                .Enrich.FromLogContext()
                .Enrich.With<CompactLogEnricher>()
                .Filter.With<SerilogEventFilter>()
                .CreateLogger();

            return logger;
        }
        catch
        {
            // Any configuration failure returns null instead of throwing, so callers have to
            // handle a null logger.
            return null;
        }
    }
    #endregion
}
