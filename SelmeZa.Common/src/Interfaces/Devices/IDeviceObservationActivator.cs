using System;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDeviceObservationActivator
{
    /// <summary>Turn on the app-level device observation (and its UI). Idempotent.</summary>
    void Initialize();

    /// <summary>True while app-level device observation is on.</summary>
    bool IsActive { get; }

    /// <summary>Fires when app-level device observation switches on/off.</summary>
    event EventHandler<bool> ActiveChanged;
}
