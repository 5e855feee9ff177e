namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// The capacity and damage a <see cref="DamagedDeviceEmulator"/> device reports: its size, sector size and the
/// ranges where reads and writes fail. Everything outside the damaged ranges reads back as the deterministic
/// <see cref="LbaPatternReadable"/> pattern.
/// </summary>
public sealed class DamagedDeviceProfile
{
    /// <summary>
    /// The failure budget of a range that no amount of retrying clears: the region stays damaged from the first
    /// access to the last.
    /// </summary>
    public const int NEVER_HEALS = -1;

    /// <summary>
    /// The default device capacity, 6 GiB.
    /// </summary>
    public const long DEFAULT_SIZE_IN_BYTES = 6L * 1024L * 1024L * 1024L;

    /// <summary>
    /// <c>ERROR_CRC</c>: a data error (cyclic redundancy check).
    /// </summary>
    public const int ERROR_CRC = 23;

    /// <summary>
    /// <c>ERROR_READ_FAULT</c>: a read fault.
    /// </summary>
    public const int ERROR_READ_FAULT = 30;

    /// <summary>
    /// A small failure budget for a healing defect: the range fails this many times and then reads correctly.
    /// </summary>
    public const int HEALING_DEFECT_BUDGET = 2;

    /// <summary>
    /// The byte offset used for a healing defect, 4 MiB.
    /// </summary>
    public const long HEALING_DEFECT_OFFSET = 4L * 1024L * 1024L;

    /// <summary>
    /// Must be positive, or DamagedDeviceOperation rejects the profile.
    /// </summary>
    public long SizeInBytes { get; init; } = DEFAULT_SIZE_IN_BYTES;

    /// <summary>
    /// Also sets the sector size that LbaPatternReadable uses to lay out its pattern.
    /// </summary>
    public int SectorSize { get; init; } = 512;

    /// <summary>
    /// Where writes fail.
    /// </summary>
    public IReadOnlyList<DamagedRange> BadWriteRanges { get; init; } = Array.Empty<DamagedRange>();

    /// <summary>
    /// Where reads fail with the Win32 drive-fault code of the range.
    /// </summary>
    public IReadOnlyList<DamagedRange> BadReadRanges { get; init; } = Array.Empty<DamagedRange>();
}
