using Microsoft.Extensions.Logging;

namespace SelmeZa.UI.Services;

/// <summary>
/// Writes the exceptions nothing else caught to the application log.
/// </summary>
public class ErrorsHandlingService(ILogger<ErrorsHandlingService> logger)
{
    public Task ProcessUnhandledException(Exception? exception)
    {
        logger.LogCritical(exception, "Unhandled exception");
        return Task.CompletedTask;
    }

    public Task ProcessUnobservedTaskException(Exception? exception)
    {
        logger.LogError(exception, "Unobserved task exception");
        return Task.CompletedTask;
    }
}
