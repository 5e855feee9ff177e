/*
 * Sends installer telemetry events to a collection endpoint, or appends them to a local NDJSON
 * file when StartupArguments.TelemetryFileMode is on. A network send passes through several steps
 * in turn. SendEventImmediately applies the overall timeout. SendEventAsync builds an encrypted
 * request via ParseEvent and TryEnrichEvent. SendRequestsWithRetry and SendRequests then post the
 * batch and interpret the status code. Failures are logged and reported as false, and only
 * cancellation by the timeout travels back up as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using SelmeZa.Installer.Models;

namespace SelmeZa.Installer.Services;

/// <summary>
/// Init-only timing values, fixed once constructed. Default is shared by every TelemetryService
/// built without explicit timings.
/// </summary>
public sealed class TelemetrySendTimings
{
    /// <summary>
    /// The budget for the whole send, retries and their waits included, not per attempt.
    /// </summary>
    public int TimeoutMs { get; init; } = 5000;
    /// <summary>
    /// Base of a linear backoff: the wait before attempt n+1 is RetryDelayMs × n.
    /// </summary>
    public int RetryDelayMs { get; init; } = 1000;
    
    public static TelemetrySendTimings Default { get; } = new();
}

public class TelemetryService : BaseService
{
    /// <summary>
    /// Total attempts, not extra retries: at most three posts.
    /// </summary>
    private const int MaxRetries = 3;
    private const string TelemetryFileName = "installer-telemetry-events.ndjson";
    
    private readonly IWebService __WebService;
    private readonly IInformationService __InformationService;
    private readonly IUserIdentityService __UserIdentityService;
    private readonly IEncryptionService __EncryptionService;
    private readonly TelemetrySendTimings __Timings;
    private readonly string __TelemetryFilePath;
    /// <summary>
    /// Serializes appends from concurrent callers on this instance, so lines written to the file
    /// don't interleave.
    /// </summary>
    private readonly object __TelemetryFileLock = new();
    
    public TelemetryService(
        IWebService webService,
        IInformationService informationService,
        IUserIdentityService userIdentityService,
        IEncryptionService encryptionService,
        TelemetrySendTimings? timings = null
    ) {
        __WebService = webService;
        __InformationService = informationService;
        __UserIdentityService = userIdentityService;
        __EncryptionService = encryptionService;
        __Timings = timings ?? TelemetrySendTimings.Default;
        __TelemetryFilePath = Path.Combine(Constants.AppDataPath, "Logs", TelemetryFileName);
    }
    
    public async Task<bool> SendEventImmediately(TelemetryEvent telemetryEvent) {
        if (telemetryEvent == null || telemetryEvent.EventName.IsEmpty()) {
            Log("Telemetry event is null or event name is empty");
            return false;
        }

        // File mode skips the signing check, the timeout and the network entirely.
        if (StartupArguments.TelemetryFileMode) {
            return SaveEventToFile(telemetryEvent);
        }

        // Unsigned builds never post; the call reports false without logging.
        if (__InformationService.IsSigned() == false) {
            return false;
        }

        // The timer starts here, so time spent enriching and encrypting also counts against
        // TimeoutMs.
        using var cts = new CancellationTokenSource(__Timings.TimeoutMs);
        
        try {
            var result = await SendEventAsync(telemetryEvent, cts.Token);
            if (result)
                Log($"Telemetry event sent successfully");

            return result;
        }
        catch (OperationCanceledException) when (cts.Token.IsCancellationRequested) {
            Log($"Sending telemetry event timed out after {__Timings.TimeoutMs}ms");
            return false;
        }
        catch (Exception e) {
            Log($"Failed to send telemetry event immediately. Error => {e}");
            return false;
        }
    }

    private async Task<bool> SendEventAsync(TelemetryEvent telemetryEvent, CancellationToken cancellationToken = default) {
        if (telemetryEvent == null) {
            Log("Telemetry event is null in SendEventAsync");
            return false;
        }
            
        try {
            cancellationToken.ThrowIfCancellationRequested();
                
            // Null means enrichment or encryption failed and was already logged, so nothing is
            // posted.
            var request = ParseEvent(telemetryEvent);
            if (request == null) {
                return false;
            }
            
            // The single request is wrapped in a one-element collection because the posting path
            // sends a list.
            return await SendRequestsWithRetry([request], cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
            Log("Telemetry event sending was cancelled");
            throw;
        }
        catch (Exception e) {
            Log($"Failed to send telemetry event. Error => {e}");
            return false;
        }
    }
    
    private async Task<bool> SendRequestsWithRetry(IEnumerable<TelemetryRequest> requests, CancellationToken cancellationToken = default)
    {
        var requestList = requests.ToList();
        int retryCount = 0;
        bool success = false;
        Exception? lastException = null;
            
        while (retryCount < MaxRetries && !success)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            try {
                if (retryCount > 0) {
                    Log($"Retry attempt {retryCount} of {MaxRetries} for sending telemetry data...");
                    // With the default timings, the waits are 1000 ms before attempt 2 and 2000 ms
                    // before attempt 3. That puts 3000 ms of the 5000 ms budget into waiting,
                    // leaving the posts about 2000 ms in total. The delay honours the token, so a
                    // timeout during a wait ends the loop at once.
                    await Task.Delay(__Timings.RetryDelayMs * retryCount, cancellationToken);
                }
                
                success = await SendRequests(requestList, cancellationToken);
                    
                if (success) {
                    if (retryCount > 0) {
                        Log($"Successfully sent telemetry data on retry attempt {retryCount}");
                    }
                    return true;
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
                Log($"Telemetry retry operation was cancelled");
                throw;
            }
            catch (Exception e) {
                // A thrown attempt is recorded and retried. A false return, meaning a status other
                // than 200 or 400, is also retried but does not set lastException. Whether
                // lastException is set decides which message below is logged.
                lastException = e;
                Log($"Failed to send telemetry on attempt {retryCount + 1}. Will retry. Error => {e.Message}");
            }
            
            retryCount++;
        }
            
        var errorMessage = lastException != null 
            ? $"Failed to send telemetry after {MaxRetries} attempts. Last error => {lastException.Message}" 
            : $"Failed to send telemetry after {MaxRetries} attempts due to server errors.";
                
        Log(errorMessage);
        return false;
    }

    private async Task<bool> SendRequests(IEnumerable<TelemetryRequest> requests, CancellationToken cancellationToken = default)
    {
        var requestList = requests.ToList();
         
        try {
            cancellationToken.ThrowIfCancellationRequested();
            
            // The list is serialized as a JSON array, even when it holds one request.
            var jsonContent = new StringContent(
                JsonSerializer.Serialize(requestList), 
                Encoding.UTF8, 
                mediaType: "application/json"
            );

            var concreteWebService = __WebService;
            var httpStatus = await concreteWebService.PostAsync<int>(
                "http://telemetry-host.example:5000",
                "telemetry-request-batch",
                jsonContent,
                false
            );
            
            switch (httpStatus) {
                case 200:
                    Log($"Batch of {requestList.Count} items was sent successfully");
                    return true;
                // 400 is reported as success, so a request the server rejects as invalid is
                // dropped rather than retried.
                case 400:
                    Log($"Invalid telemetry request - skip");
                    return true;
                default:
                    Log($"Can't send telemetry event. Http status code => {httpStatus}");
                    return false;
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
            Log("HTTP request was cancelled");
            throw;
        }
        catch (Exception e) {
            // Logged and rethrown so the retry loop counts the attempt as failed.
            Log($"Can't send event. Error => {e}");
            throw;
        }
    }
    
    private TelemetryRequest? ParseEvent(TelemetryEvent telemetryEvent) {
        try {
            // Enrichment runs before encryption so the encrypted data includes the added fields.
            // It changes the event passed in, and that same object is also placed in the request
            // as Event.
            if (TryEnrichEvent(telemetryEvent) == false) {
                return null;
            }

            var encryptedData = __EncryptionService.Encrypt(telemetryEvent);
            // An empty result from the encryptor counts as failure.
            if (encryptedData.IsEmpty()) {
                Log("Can't encrypt event");
                return null;
            }
            
            return new TelemetryRequest {
                Event = telemetryEvent,
                Data = encryptedData
            };
        }
        catch (Exception e) {
            Log($"Can't process event. Error => {e}");
            return null;
        }
    }

    /// <summary>
    /// Turns any exception from the lookups (user id, version, signing state) or the With calls
    /// into a logged false.
    /// </summary>
    private bool TryEnrichEvent(TelemetryEvent telemetryEvent) {
        try {
            telemetryEvent
                .WithDistinctId(__UserIdentityService.GetUserID())
                .WithUserClient(ClientType.Installer)
                .WithOsName(RuntimeInformation.OSDescription)
                .WithAppVersion(__InformationService.GetApplicationVersion().ToString())
                .WithOfficialReleaseInformation(__InformationService.IsSigned())
                .WithEventTime();
            
            return true;
        }
        catch (Exception e) {
            Log($"Can't enrich event. Error => {e}");
            return false;
        }
    }

    private bool SaveEventToFile(TelemetryEvent telemetryEvent)
    {
        // File mode enriches the event too, but only its name and properties are written below.
        if (TryEnrichEvent(telemetryEvent) == false) {
            return false;
        }

        try
        {
            lock (__TelemetryFileLock)
            {
                var directory = Path.GetDirectoryName(__TelemetryFilePath);
                // With no directory part, there is nothing to create, so the event is dropped.
                if (directory.IsEmpty())
                {
                    Log("Telemetry file path is invalid");
                    return false;
                }

                Directory.CreateDirectory(directory);

                // A null name or null properties become empty values, so every line is a complete
                // JSON object.
                var fileEvent = new FileTelemetryEvent
                {
                    EventName = telemetryEvent.EventName ?? string.Empty,
                    Properties = telemetryEvent.Properties ?? new Dictionary<string, string>()
                };
                var serialized = JsonSerializer.Serialize(fileEvent);

                // Writes one JSON object plus a newline per event in UTF-8, creating the file if
                // needed, which keeps the file line-delimited.
                File.AppendAllText(__TelemetryFilePath, serialized + Environment.NewLine, Encoding.UTF8);
                return true;
            }
        }
        catch (Exception e)
        {
            Log($"Failed to write telemetry event to file. Error => {e}");
            return false;
        }
    }

    /// <summary>
    /// The shape of each file line, with keys event_name and properties set by the attributes
    /// rather than the C# names.
    /// </summary>
    private sealed class FileTelemetryEvent
    {
        [JsonPropertyName("event_name")]
        public string EventName { get; set; }

        [JsonPropertyName("properties")]
        public Dictionary<string, string> Properties { get; set; }
    }
}
