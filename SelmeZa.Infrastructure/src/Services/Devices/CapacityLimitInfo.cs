namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// The max addresses of an ATA drive: the one it shows now, the native one behind an HPA, the one
/// a DCO allows and the accessible max address. Null where the drive was not asked or did not
/// answer.
/// </summary>
public sealed class CapacityLimitInfo(ulong currentMaxLba, ulong? nativeMaxLba, ulong? dcoMaxLba, ulong? accessibleMaxLba)
{
    public ulong CurrentMaxLba { get; } = currentMaxLba;

    public ulong? NativeMaxLba { get; } = nativeMaxLba;

    public ulong? DcoMaxLba { get; } = dcoMaxLba;

    public ulong? AccessibleMaxLba { get; } = accessibleMaxLba;
}
