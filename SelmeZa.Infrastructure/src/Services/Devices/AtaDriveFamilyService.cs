using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices;

[SupportedOSPlatform("windows")]
public class AtaDriveFamilyService
{
    /// <summary>
    /// Passes a drive's ATA identify data to DriveFamily.Detect and returns its result.
    /// </summary>
    public Native.ATA.DriveFamily DetectFamily(in Native.ATA.ATA_IDENTIFY_DEVICE identify) => Native.ATA.DriveFamily.Detect(identify);
}
