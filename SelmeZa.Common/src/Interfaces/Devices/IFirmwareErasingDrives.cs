using System;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>
/// Marks drives that are mid‑firmware‑erase.
/// </summary>
public interface IFirmwareErasingDrives
{
    /// <summary>
    /// Marks the drive as erasing for the lifetime of the returned disposable; disposing
    /// removes the mark.
    /// </summary>
    IDisposable MarkErasing(DeviceInfo device);

    /// <summary>
    /// True if the drive is marked erasing by a process other than this one.
    /// </summary>
    bool IsBeingErasedByAnotherProcess(string systemId);

    /// <summary>
    /// Data source of the process erasing this drive, if one is still running.
    /// </summary>
    DeviceEntity FindDataSourceOfErasingDrive(string systemId);
}
