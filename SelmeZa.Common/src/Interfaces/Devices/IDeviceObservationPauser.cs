using System;

namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>
/// Discretionary pause for the app-level device observation. Pauses nest by reference
/// count and tolerate releasing from any thread.
/// </summary>
public interface IDeviceObservationPauser
{
    /// <summary>
    /// PausedChanged carries the new IsPaused value.
    /// </summary>
    bool IsPaused { get; }
    event EventHandler<bool> PausedChanged;

    /// <summary>
    /// Holds observation paused until the returned token is disposed.
    /// </summary>
    IDisposable BeginPause();
}
