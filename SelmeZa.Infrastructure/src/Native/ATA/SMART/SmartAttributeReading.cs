/*
 * Values SmartTableParser reads for one attribute id, paired with its threshold.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART;

public sealed record SmartAttributeReading(
    byte Id,
    long Normalized,
    long Worst,
    long Raw,
    long Threshold
);
