/*
 * Reports an exception as a "Global_Error" telemetry event, sent at once through the injected
 * TelemetryService. The event carries the exception's message and source, the OS version, and the
 * machine, user and domain names, plus the stack trace in pieces. Any failure while building or
 * sending the event is written to the file log and swallowed, so a crash report never throws back
 * into its caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Models;
using SelmeZa.Installer.Helpers;

namespace SelmeZa.Installer.Services;

public class CrashService
{
    private readonly TelemetryService __TelemetryService;

    public CrashService(TelemetryService telemetryService)
    {
        __TelemetryService = telemetryService;
    }

    public async Task SendCrashEvent(Exception exception)
    {
        try
        {
            var parameters = new Dictionary<string, string>
            {
                { "message", exception?.Message },
                { "source", exception?.Source },
                { "os_version", Environment.OSVersion.Version.ToString() },
                { "machine_name", Environment.MachineName },
                { "user_name", Environment.UserName },
                { "domain_name", Environment.UserDomainName },
            };

            // The stack trace is split by the DivideStringIntoChunks extension, called with the
            // "stack_trace" prefix and a size of 255, and the pieces are added next to the fixed
            // keys.
            var stackTrace = exception?.StackTrace.DivideStringIntoChunks("stack_trace", 255);

            if (stackTrace != null)
            {
                parameters.AddRange(stackTrace);
            }

            var telemetryEvent = new TelemetryEvent("Global_Error", parameters);
            await __TelemetryService.SendEventImmediately(telemetryEvent);
        }
        catch (Exception postException)
        {
            FileLogger.Log($"Can't send event. Error => {postException}");
        }
    }
}
