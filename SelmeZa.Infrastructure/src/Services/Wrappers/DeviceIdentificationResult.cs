/*
 * Mutable result of identifying one drive: its identity, a key, supported erase modes, a sanitize
 * state that stays Unknown until set, a security lock and a route.
 */
using SelmeZa.Domain.Enums;
using SelmeZa.Domain.Models;
using SelmeZa.Infrastructure.Services.Devices;
using System.Collections.Generic;

namespace SelmeZa.Infrastructure.Services.Wrappers;

internal sealed class DeviceIdentificationResult
{
    public DeviceIdentity Identity { get; } = new();
    public string? IdentityKey { get; set; }
    public IReadOnlySet<EraseMode> SupportedEraseModes { get; set; }
    public SanitizeState SanitizeState { get; set; } = SanitizeState.Unknown;
    public SecurityLock SecurityLock { get; set; }
    public KnownDriveRoute Route { get; set; }
}
