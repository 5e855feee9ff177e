namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// One bad region of a <see cref="DamagedDeviceEmulator"/> device's media - a bad sector or dead block - and the
/// Win32 drive-fault code reported when an access overlaps it. Any access that overlaps the range fails, whatever
/// its offset and length.
/// </summary>
/// <remarks>
/// A <see cref="FailureBudget"/> decides how many failures the range throws before it heals:
/// <see cref="DamagedDeviceProfile.NEVER_HEALS"/> for a region damaged for the whole run, or a finite budget for one
/// that fails its first few accesses and then behaves.
/// </remarks>
/// <param name="Start">The byte offset the damaged region begins at; negative ranges match nothing.</param>
/// <param name="Length">The size of the damaged region in bytes.</param>
/// <param name="ErrorCode">
/// The Win32 <c>ERROR_</c> code the I/O error reports
/// (<see cref="DamagedDeviceProfile.ERROR_CRC"/> by default).
/// </param>
/// <param name="FailureBudget">
/// How many accesses throw before the range starts behaving, or <see cref="DamagedDeviceProfile.NEVER_HEALS"/>
/// (the default) for damage that lasts the whole run. Every throwing access counts against the budget.
/// </param>
public sealed record DamagedRange(
    long Start,
    long Length,
    int ErrorCode = DamagedDeviceProfile.ERROR_CRC,
    int FailureBudget = DamagedDeviceProfile.NEVER_HEALS);
