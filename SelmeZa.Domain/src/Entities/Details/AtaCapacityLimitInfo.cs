namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Describes current SATA drive capacity restrictions.
/// HPA (Host protected area) and DCO (Device configuration overlay) may impose
/// limitations on the capacity of a disk.
/// </summary>
/// <param name="CurrentCapacityInBytes">
/// The actual drive capacity. Normally this is the full addressable capacity of the drive.
/// However, if the drive is limited with an HPA or DCO, the capacity will be
/// the limited capacity.
/// </param>
/// <param name="NativeCapacityInBytes">
/// The native drive capacity - the full drive capacity without any limitations.
/// If no HPA limits the capacity of a drive, this will equal <see cref="CurrentCapacityInBytes"/>.
/// </param>
/// <param name="DcoCapacityInBytes">
/// The drive capacity as set by DCO. This is the capacity of the drive after setting the DCO,
/// before setting any HPA. If no DCO limits the capacity of the drive, this will be <c>null</c>.
/// If no HPA limits the capacity of the drive, <see cref="NativeCapacityInBytes"/>
/// will equal <see cref="CurrentCapacityInBytes"/>, and <see cref="DcoCapacityInBytes"/> will equal
/// <see cref="AccessibleCapacityInBytes"/>.
/// </param>
/// <param name="AccessibleCapacityInBytes">
/// The drive capacity as set by the most recently activated HPA. This is the capacity of a drive after first setting the DCO
/// then setting HPA. If no HPA limits the capacity of the drive, this will be <c>null</c>.
/// </param>
// ReSharper disable once NotAccessedPositionalProperty.Global
public sealed record AtaCapacityLimitInfo(long CurrentCapacityInBytes, long? NativeCapacityInBytes,
    long? DcoCapacityInBytes, long? AccessibleCapacityInBytes)
{
    /// <summary>
    /// Returns true if an HPA limits the capacity of the drive.
    /// </summary>
    public bool IsHpaLimited => NativeCapacityInBytes > CurrentCapacityInBytes;

    /// <summary>
    /// Returns true if a DCO limits the capacity of the drive.
    /// </summary>
    public bool IsDcoLimited =>
        DcoCapacityInBytes > Math.Max(NativeCapacityInBytes ?? 0, CurrentCapacityInBytes);

    /// <summary>
    /// Returns true if an HPA created after a DCO limits the capacity of the drive.
    /// </summary>
    public bool IsAmaLimited => AccessibleCapacityInBytes > CurrentCapacityInBytes;

    /// <summary>
    /// Returns true if a drive is capacity limited.
    /// </summary>
    public bool IsLimited => IsHpaLimited || IsDcoLimited || IsAmaLimited;

    /// <summary>
    /// Create an instance of <see cref="AtaCapacityLimitInfo"/> from the max LBAs reported by the drive.
    /// </summary>
    /// <param name="currentMaxLba">LBA of the drive's reported capacity.</param>
    /// <param name="windowsCapacityInBytes">
    /// The capacity reported to Windows, used as fallback when <paramref name="currentMaxLba"/> is 0.
    /// </param>
    /// <param name="logicalSectorSize">
    /// The logical sector size of the drive in bytes (e.g. 512 or 4096).
    /// </param>
    public static AtaCapacityLimitInfo Create(ulong currentMaxLba, long windowsCapacityInBytes, ulong? nativeMaxLba,
        ulong? dcoMaxLba, ulong? accessibleMaxLba, int logicalSectorSize)
    {
        // A zero or negative sector size would zero out or invert every byte figure, so anything
        // not positive falls back to 512 bytes per sector.
        var sectorSize = logicalSectorSize > 0 ? logicalSectorSize : 512;

        // currentMaxLba reflects the current effective capacity.
        // If the drive doesn't expose it (returns 0), windowsCapacityInBytes is used instead.
        var currentBytes = currentMaxLba > 0
            ? ToBytes(currentMaxLba, sectorSize)!.Value
            : windowsCapacityInBytes;

        // Each optional LBA stays null when the drive does not report it, so the matching capacity
        // is null and the comparisons in the Is*Limited properties evaluate to false for it.
        var nativeBytes = ToBytes(nativeMaxLba, sectorSize);
        // A max LBA is the last addressable sector, so the byte size counts one more sector: a max
        // LBA of 999 with 512-byte sectors gives 1000 * 512 = 512000 bytes.
        var dcoBytes = ToBytes(dcoMaxLba, sectorSize);
        // The accessible max LBA gives the capacity behind an HPA set after a DCO, which
        // IsAmaLimited compares against the current capacity.
        var amaBytes = ToBytes(accessibleMaxLba, sectorSize);

        // Only the current capacity can come from the Windows figure; native, DCO and accessible
        // capacities are derived from the drive's LBAs alone.
        return new AtaCapacityLimitInfo(currentBytes, nativeBytes, dcoBytes, amaBytes);
    }

    /// <summary>
    /// Converts a max LBA to capacity in bytes using the drive's logical sector size.
    /// </summary>
    private static long? ToBytes(ulong? maxLba, int sectorSize)
        => maxLba.HasValue ? ((long)maxLba.Value + 1) * sectorSize : null;
}
