using SelmeZa.Common.Extensions;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common;

/// <summary>
/// Provides convenience methods for creating common drive-related telemetry events.
/// </summary>
public static class DriveTelemetry
{
    #region Constants

    /// <summary>
    /// The telemetry property key for the device model.
    /// </summary>
    private const string MODEL = "Model";

    #endregion

    #region Public methods

    /// <summary>
    /// Creates a telemetry event for a device operation.
    /// </summary>
    /// <param name="eventName">The telemetry event name to use.</param>
    /// <param name="device">The device the event is about.</param>
    /// <returns>A telemetry event populated with standard device properties for SelmeZa.</returns>
    public static TelemetryEvent Create(string eventName, DeviceInfo? device)
    {
        var telemetryEvent = new TelemetryEvent(eventName);
        // Model is always supplied. A null device gives an empty string rather than omitting the
        // property.
        telemetryEvent.WithProperty(MODEL, device?.GetDeviceName() ?? string.Empty);
        return telemetryEvent;
    }

    #endregion
}
