/*
 * Packages an exception and basic machine and user details into a "Global_Error" telemetry event
 * and hands the event to the telemetry service.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;

namespace SelmeZa.Infrastructure.Services;

public class CrashService : ICrashService
{
    private readonly ILogger<CrashService> __Logger;
    private readonly ITelemetryService __TelemetryService;

    public CrashService(ILogger<CrashService> logger, ITelemetryService telemetryService)
    {
        __Logger = logger;
        __TelemetryService = telemetryService;
    }

    public Task SendCrashEvent(Exception exception)
    {
        try
        {
            // A null exception still sends an event, with null message and source. The
            // null-conditional chain below then yields null, so no stack entries are added.
            var telemetryProperties = new Dictionary<string, string?>
            {
                { "message", exception?.Message },
                { "source", exception?.Source },
                { "os_version", Environment.OSVersion.Version.ToString() },
                { "machine_name", Environment.MachineName },
                { "user_name", Environment.UserName },
                { "domain_name", Environment.UserDomainName },
            };
            // The stack trace is split into 255-character pieces under keys based on
            // "stack_trace", which are then merged into the properties.
            var stackChunks = exception?.StackTrace.DivideStringIntoChunks("stack_trace", 255);
            if (stackChunks != null)
            {
                telemetryProperties.AddRange(stackChunks);
            }
            var eventEvent = new TelemetryEvent("Global_Error", telemetryProperties);
            // Only exceptions thrown while building or dispatching the event are caught below. A
            // fault inside the returned task reaches whoever awaits it.
            return __TelemetryService.FireEventAsync(eventEvent, false);
        }
        catch (Exception e)
        {
            __Logger.LogInformation($"Can't send event. Error => {e}");
            return Task.CompletedTask;
        }
    }
}
