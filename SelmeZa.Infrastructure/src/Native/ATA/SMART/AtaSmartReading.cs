/*
 * Holds one SMART read: the raw data and threshold sectors, interpreted attributes, and optional
 * totals.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART;

public sealed record AtaSmartReading(
    byte[] Data,
    byte[] Thresholds,
    IReadOnlyList<InterpretedSmartAttribute> Attributes,
    long? PowerOnHours = null,
    long? HostWrittenBytes = null,
    long? HostReadBytes = null
);
