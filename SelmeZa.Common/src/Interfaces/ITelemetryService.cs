/*
 * Telemetry sender: fire events synchronously, asynchronously with a force flag, or immediately
 * with a result; also reacts to enabling changes and starts monitoring.
 */
using System.Threading.Tasks;
using SelmeZa.Common.Models;

namespace SelmeZa.Common.Interfaces;

public interface ITelemetryService
{
    void FireEvent(TelemetryEvent telemetryEvent);
    Task FireEventAsync(TelemetryEvent telemetryEvent, bool forceSend);
    Task<TelemetrySendResult> SendEventImmediately(TelemetryEvent telemetryEvent);
    Task TelemetrySettingsChanged(bool isEnabled);
    Task LaunchMonitoring();
    void Init();
}
