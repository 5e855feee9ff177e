using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace SelmeZa.BL.Erase.Sanitize;

/// <summary>
/// Shapes the erase a running sanitize is followed as, built from the record of the operation that
/// started it.
/// </summary>
public sealed class ActiveSanitizeEraseSettings
{
private readonly ILogger<ActiveSanitizeEraseSettings> __Logger;

public ActiveSanitizeEraseSettings(ILogger<ActiveSanitizeEraseSettings> logger)
{
__Logger = logger;
}

/// <remarks> The plan is pinned to the default and the pass list is left empty.</remarks>
public EraseSettings For(ActiveSanitize active)
{
DeviceId deviceId = active.Device.ToDeviceId();
// A missing last operation, or one with an unknown action, is followed as SanitizeUnknown.
EraseMode mode = ModeOf(active.Status.LastOperation) ?? EraseMode.SanitizeUnknown;

__Logger.LogInformation("SANITIZE: running on {Model}. Mode => {Mode}", active.Device.Model, mode);

var settings = new SelmeZa.BL.Settings.ProcessSettingsBuilder()
               .WithTarget(deviceId)
               .WithRangeSettings(0, active.Device.SizeInBytes)
               .WithMountTargetSettings(false)
               .WithShutdownOnSuccess(false)
               .WithEraseMode(mode)
               .WithErasePlanMode(ErasePlanMode.SinglePass)
               .BuildEraseSettings([], FileSystemType.None);
// This flag makes the run follow the sanitize already in progress, built with an empty pass list,
// instead of starting a new erase.
settings.TracksRunningSanitize = true;
return settings;
}

/// <returns> <see langword="null"/> when no known operation is recorded. </returns>
private static EraseMode? ModeOf(SanitizeOperation? operation) => operation?.Action switch
{
SanitizeAction.BlockErase   => EraseMode.SanitizeBlock,
SanitizeAction.Overwrite => EraseMode.SanitizeOverwrite,
SanitizeAction.CryptoErase  => EraseMode.SanitizeCrypto,
_                  => null,
};
}
