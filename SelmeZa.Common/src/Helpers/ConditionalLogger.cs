using Serilog;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Common.Helpers;

/// <summary>
/// Writes to the shared Serilog logger that the client configured.
/// </summary>
public class ConditionalLogger : IConditionalLogger
{
    public void Log(string message) => Serilog.Log.Information(message);

    public void LogError(Exception exception, string message) => Serilog.Log.Error(exception, message);

    public void LogWarning(string message) => Serilog.Log.Warning(message);
}
