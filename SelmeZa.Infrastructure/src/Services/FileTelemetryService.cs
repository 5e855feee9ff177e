/*
 * Implements the telemetry service by appending each event as one JSON line to a file in the log
 * directory. Init must run first: it sets the file path and caches the enabled flag from stored
 * settings. Both event entry points check the flag and the event name, add identity, client, OS,
 * version, signing, portable and time properties, then append under a lock. SendEventImmediately
 * reports success whenever enrichment succeeds, because write errors are only logged.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeZa.Infrastructure.Services;

public sealed class FileTelemetryService : ITelemetryService
{
    /// <summary>
    /// Shape of one line in the file: the event name and its properties under snake_case JSON
    /// names.
    /// </summary>
    private sealed class FileTelemetryEvent
    {
        [JsonPropertyName("event_name")]
        public string EventName { get; set; }

        [JsonPropertyName("properties")]
        public Dictionary<string, string> Properties { get; set; }
    }

    private Microsoft.Extensions.Logging.ILogger<FileTelemetryService> __Logger;
    private IUserIdentityService __UserInfo;
    private IClientResolver __ClientResolver;
    private IInformationService __InformationService;
    private IDirectoriesService __DirectoriesService;
    private IApplicationSettingsRepository __ApplicationSettingsRepository;
    private IAppDataService __AppDataService;

    private const string TELEMETRY_FILE_NAME = "telemetry-events.ndjson";
    /// <summary>
    /// Serializes appends from concurrent callers on this instance, so lines from different events
    /// do not interleave.
    /// </summary>
    private readonly Lock __TelemetryFileLock;
    private string? __TelemetryFilePath;
    private bool __IsTelemetryEnabled;

    public FileTelemetryService(
        ILogger<FileTelemetryService> logger,
        IUserIdentityService userIdentityService,
        IClientResolver clientResolver,
        IInformationService informationService,
        IDirectoriesService directoriesService,
        IApplicationSettingsRepository applicationSettingsRepository,
        IAppDataService appDataService)
    {
        __Logger = logger;
        __UserInfo = userIdentityService;
        __ClientResolver = clientResolver;
        __InformationService = informationService;
        __DirectoriesService = directoriesService;
        __ApplicationSettingsRepository = applicationSettingsRepository;
        __AppDataService = appDataService;

        __TelemetryFileLock = new Lock();
    }

    public void Init()
    {
        __TelemetryFilePath = Path.Combine(__DirectoriesService.GetLogDirectoryPath(), TELEMETRY_FILE_NAME);
        // Caches the flag from the latest settings record. Afterwards it changes only through
        // TelemetrySettingsChanged.
        __IsTelemetryEnabled = __ApplicationSettingsRepository.FindLastOrCreate().IsTelemetryEnabled;
    }

    /// <summary>
    /// A repeated value is skipped so the stored record is not rewritten. Otherwise the cached flag
    /// changes at once and the new value is persisted through the app-data service.
    /// </summary>
    public Task TelemetrySettingsChanged(bool isEnabled)
    {
        if (__IsTelemetryEnabled == isEnabled)
        {
            __Logger.LogDebug("Skip updating the same value of IsTelemetryEnabled");
            return Task.CompletedTask;
        }
        __IsTelemetryEnabled = isEnabled;
        __AppDataService.UpdateAppDataProperty<bool>((record, value) => record.IsTelemetryEnabled = value, __IsTelemetryEnabled);

        return Task.CompletedTask;
    }

    /// <summary>
    /// File output needs no monitoring, so this completes immediately.
    /// </summary>
    public Task LaunchMonitoring()
    {
        return Task.CompletedTask;
    }

    public Task FireEventAsync(TelemetryEvent telemetryEvent, bool forceSend)
    {
        if (!__IsTelemetryEnabled)
        {
            __Logger.LogDebug("Telemetry is disabled");
            return Task.CompletedTask;
        }

        if (telemetryEvent == null || telemetryEvent.EventName.IsEmpty())
        {
            __Logger.LogInformation("Telemetry event is null or event name is empty");
            return Task.CompletedTask;
        }

        if (TryEnrichEvent(telemetryEvent))
        {
            WriteEventToFile(telemetryEvent);
        }

        return Task.CompletedTask;
    }

    public void FireEvent(TelemetryEvent telemetryEvent)
    {
        // The task can be discarded because FireEventAsync does all its work synchronously and
        // returns an already completed task.
        _ = FireEventAsync(telemetryEvent, false);
    }

    public Task<TelemetrySendResult> SendEventImmediately(TelemetryEvent telemetryEvent)
    {
        if (!__IsTelemetryEnabled)
        {
            __Logger.LogDebug("Telemetry is disabled");
            return Task.FromResult(TelemetrySendResult.Fail("Telemetry is disabled"));
        }

        if (telemetryEvent == null || telemetryEvent.EventName.IsEmpty())
        {
            __Logger.LogInformation("Telemetry event is null or event name is empty");
            return Task.FromResult(TelemetrySendResult.Fail("Event was empty"));
        }

        if (TryEnrichEvent(telemetryEvent))
        {
            WriteEventToFile(telemetryEvent);
            return Task.FromResult(TelemetrySendResult.Success());
        }

        return Task.FromResult(TelemetrySendResult.Fail("Event not parsable"));
    }

    /// <summary>
    /// Mutates the passed event in place through the fluent With* calls. Any exception from the
    /// identity, client or information services is logged, and the event is then skipped.
    /// </summary>
    private bool TryEnrichEvent(TelemetryEvent telemetryEvent)
    {
        try
        {
            telemetryEvent
                .WithDistinctId(__UserInfo.GetUserID())
                .WithUserClient(__ClientResolver.GetClientType())
                .WithOsName(RuntimeInformation.OSDescription)
                .WithAppVersion(__InformationService.GetApplicationVersion().ToString())
                .WithOfficialReleaseInformation(__InformationService.IsSigned())
                .WithPortableInformation(__InformationService.IsPortableVersion())
                .WithEventTime();

            return true;
        }
        catch (Exception ex)
        {
            __Logger.LogError($"Can't enrich event. Error => {ex}");
            return false;
        }
    }

    private void WriteEventToFile(TelemetryEvent telemetryEvent)
    {
        try
        {
            using Lock.Scope _ = __TelemetryFileLock.EnterScope();
            string? filePath = __TelemetryFilePath;
            // If Init has not run, the path is still null, so the event is dropped with a log
            // entry.
            if (filePath.IsEmpty())
            {
                __Logger.LogError("Telemetry file path is not initialized");
                return;
            }

            var payload = new FileTelemetryEvent
            {
                EventName = telemetryEvent.EventName ?? string.Empty,
                Properties = telemetryEvent.Properties ?? new Dictionary<string, string>()
            };
            string line = JsonSerializer.Serialize(payload);
            // One serialized object plus a newline per event produces newline-delimited JSON. The
            // file is created if it is missing.
            File.AppendAllText(filePath!, line + Environment.NewLine, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            __Logger.LogError($"Failed to write telemetry event to file. Error => {ex}");
        }
    }
}
