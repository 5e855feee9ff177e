using System.Runtime.Versioning;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// The <see cref="Disk"/>'s native adapter for a device whose media is partly unreadable: accesses that overlap the
/// profile's damaged ranges fail, every other read returns <see cref="LbaPatternReadable"/>'s deterministic pattern,
/// and writes are discarded.
/// </summary>
/// <remarks>
/// <see cref="OpenDevice"/> hands back a <see cref="DamagedDeviceStream"/> of the profile's size. The stream reports
/// every access to this operation, which is where the damage is raised.
/// </remarks>
internal sealed class DamagedDeviceOperation : IDeviceOperation
{
    /// <summary>
    /// An HRESULT with severity set and facility 7. Or-ing a Win32 code into the low word gives the
    /// form the platform uses for Win32 errors, for example 23 becomes 0x80070017.
    /// </summary>
    private const int FACILITY_WIN32 = unchecked((int)0x80070000);

    private readonly DamagedDeviceProfile __Profile;
    private readonly IReadOnlyList<DamagedRegion> __BadWriteRegions;
    private readonly IReadOnlyList<DamagedRegion> __BadReadRegions;
    /// <summary>
    /// Each open gets a new number that is passed to the DeviceStream. It is never decreased,
    /// because CloseDevice does nothing.
    /// </summary>
    private int __OpenCount;

    public DamagedDeviceOperation(DamagedDeviceProfile profile)
    {
        // A zero or negative size would leave no readable media, so it is refused here rather than
        // on first access.
        if (profile.SizeInBytes <= 0L)
        {
            throw new ArgumentOutOfRangeException(nameof(profile), $"A damaged device emulator cannot be {profile.SizeInBytes} bytes");
        }

        __Profile = profile;
        // Regions are built once per operation. Their failure counters therefore live as long as
        // the operation, not as long as any one stream.
        __BadWriteRegions = ToRegions(profile.BadWriteRanges, "Unwritable");
        __BadReadRegions = ToRegions(profile.BadReadRanges, "Unreadable");
    }

    public void OnWriteAttempt(long offset, int count)
    {
        ThrowIfHit(__BadWriteRegions, offset, count);
    }

    public void OnReadAttempt(long offset, int count)
    {
        ThrowIfHit(__BadReadRegions, offset, count);
    }

    public DeviceStream OpenDevice(string devicePath, OpenMode mode)
    {
        __OpenCount++;

        // Each open gets a new stream with its position at 0, but every stream reports back to
        // this operation's shared regions.
        return new DeviceStream(new DamagedDeviceStream(this, __Profile.SizeInBytes, __Profile.SectorSize), __OpenCount, __Profile.SectorSize);
    }

    public void CloseDevice(DeviceStream stream, bool updateProperties = true)
    {
    }

    public bool IsMount(nint handle)
    {
        return false;
    }

    public bool IsOffline(nint handle)
    {
        return false;
    }

    public bool OfflineDevice(nint handle, bool enable)
    {
        return true;
    }

    public bool ReadOnlyDevice(nint handle, bool enable)
    {
        return true;
    }

    /// <summary>
    /// Never a system disk - the damage emulator stands in for a throwaway device.
    /// </summary>
    public bool IsSystemDisk(string path)
    {
        return false;
    }

    private static IReadOnlyList<DamagedRegion> ToRegions(IReadOnlyList<DamagedRange> ranges, string description)
    {
        return ranges.Select(range => new DamagedRegion(range, description)).ToList();
    }

    private static void ThrowIfHit(IReadOnlyList<DamagedRegion> regions, long offset, int count)
    {
        // The first overlapping region that still has budget throws, so a region later in the list
        // is not charged for that access.
        foreach (DamagedRegion region in regions)
        {
            region.ThrowIfHit(offset, count);
        }
    }

    /// <summary>
    /// Builds the <see cref="IOException"/> a damaged access surfaces as: an I/O error whose
    /// <see cref="Exception.HResult"/> carries <paramref name="win32ErrorCode"/> in the Win32 facility.
    /// </summary>
    private static IOException MakeWin32IoException(int win32ErrorCode, string message)
    {
        return new IOException(message, FACILITY_WIN32 | win32ErrorCode);
    }

    private sealed class DamagedRegion
    {
        private readonly DamagedRange __Range;
        private readonly long __End;
        private readonly string __Description;
        private int __Failures;

        public DamagedRegion(DamagedRange range, string description)
        {
            __Range = range;
            // A range with a negative start matches nothing.
            __End = range.Start < 0L ? -1L : range.Start + range.Length;
            __Description = description;
        }

        /// <summary>
        /// Throws while the access overlaps the range and the configured budget has not been spent; every throwing
        /// access counts against the budget.
        /// </summary>
        public void ThrowIfHit(long offset, int count)
        {
            if (!Overlaps(offset, count))
            {
                return;
            }

            // A finite budget stops throwing once it is spent. A budget of 0 never throws, and
            // NEVER_HEALS always throws.
            if (__Range.FailureBudget != DamagedDeviceProfile.NEVER_HEALS &&
                __Failures >= __Range.FailureBudget)
            {
                return;
            }

            // Counted before the throw, so the exception itself is what spends the budget. With a
            // budget of 2, the third overlapping access succeeds.
            __Failures++;
            throw MakeWin32IoException(__Range.ErrorCode, $"{__Description} region at offset {offset}");
        }

        private bool Overlaps(long offset, int count)
        {
            // This is a half-open overlap test: an access that ends exactly at Start, or begins
            // exactly at the end, does not hit. A zero-length range never matches.
            return __Range.Start >= 0L &&
                   offset < __End &&
                   offset + count > __Range.Start;
        }
    }
}
