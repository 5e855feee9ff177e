/*
 * Pairs DeviceInfo with optional format, name and disk type strings.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

public record SmartAttribute(DeviceInfo DeviceInfo, string Format = "", string Name = "", string DiskType = "");
