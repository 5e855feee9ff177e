using System;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices;

/// <summary>Process-local registry of drives this app has found unreadable (frozen SATA,
/// locked NVMe).</summary>
public interface IUnreadableDrives
{
    /// <summary>
    /// Changed carries the device path whose entry changed.
    /// </summary>
    event EventHandler<string> Changed;
    void Add(string devicePath, UnreadableReason reason);
    /// <summary>
    /// The two-argument Remove clears one reason; the one-argument form clears the drive entirely.
    /// </summary>
    void Remove(string devicePath, UnreadableReason reason);
    void Remove(string devicePath);
    UnreadableReason ReasonOf(string devicePath);
}
