/*
 * Wraps IOCTL_SCSI_PASS_THROUGH_DIRECT. Send copies a CDB and optional data into a native request
 * block, calls DeviceIoControl on the drive handle and returns a ScsiResult holding delivery, SCSI
 * status, sense bytes and Win32 error. The block pairs the pass-through structure with a sense
 * area in one struct. The data travels through a separately allocated aligned native buffer that
 * is freed on every exit after allocation. Describe turns a result into text and parses sense only
 * when the status is not GOOD.
 */
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native.SCSI;

/// <summary>
/// What came back from one SCSI command: whether it was delivered at all, the SCSI status and
/// the sense data.
/// </summary>
public sealed record ScsiResult(bool Sent, byte ScsiStatus, byte[] Sense, int Win32Error)
{
    /// <summary>
    /// Requires delivery and status zero; a CHECK CONDITION or any other nonzero status counts as
    /// failure even when sense came back.
    /// </summary>
    public bool Succeeded => Sent && ScsiStatus == 0;

    public string Describe()
        => !Sent
            ? $"the command was not delivered, Win32 error {Win32Error}"
            : ScsiStatus == 0
                ? "SCSI status GOOD"
                : $"SCSI status 0x{ScsiStatus:X2}, sense {ScsiSenseParser.Parse(Sense)}";
}

/// <summary>
/// Sends one CDB through IOCTL_SCSI_PASS_THROUGH_DIRECT.
/// </summary>
public static class ScsiPassthrough
{
    public const uint IOCTL_SCSI_PASS_THROUGH_DIRECT = 0x0004D014;

    public const byte SCSI_IOCTL_DATA_OUT = 0;
    public const byte SCSI_IOCTL_DATA_IN = 1;
    public const byte SCSI_IOCTL_DATA_UNSPECIFIED = 2;

    private const int MAX_SENSE_LENGTH = 64;
    private const int DATA_ALIGNMENT = 4096;

    /// <summary>
    /// Sequential layout follows the native structure. The IntPtr field makes its size and padding
    /// differ between 32- and 64-bit processes, and the sizeof and OffsetOf calls below pick that
    /// up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SCSI_PASS_THROUGH_DIRECT
    {
        public ushort Length;
        public byte ScsiStatus;
        public byte PathId;
        public byte TargetId;
        public byte Lun;
        public byte CdbLength;
        public byte SenseInfoLength;
        public byte DataIn;
        public uint DataTransferLength;
        public uint TimeOutValue;
        public IntPtr DataBuffer;
        public uint SenseInfoOffset;
        public fixed byte Cdb[16];
    }

    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct SCSI_PASS_THROUGH_DIRECT_WITH_SENSE
    {
        public SCSI_PASS_THROUGH_DIRECT Sptd;
        /// <summary>
        /// Filler sits between the structure and the sense bytes; the actual sense offset is
        /// measured at run time rather than assumed.
        /// </summary>
        public uint Filler;
        public fixed byte Sense[MAX_SENSE_LENGTH];
    }

    /// <summary>
    /// Sends the CDB with the data buffer in the given direction (0 out, 1 in, 2 none). Data read
    /// from the device is copied back into the buffer.
    /// </summary>
    public static unsafe ScsiResult Send(DriveIoHandle handle, byte[] cdb, byte direction, Span<byte> data, uint timeoutSeconds, byte senseLength = 32)
    {
        // An unopened handle gives a not-sent result with the open error, and nothing is
        // allocated.
        if (!handle.IsOpen)
            return new ScsiResult(false, 0, [], handle.OpenError);
        if (cdb.Length > 16)
            throw new ArgumentException("A CDB holds at most 16 bytes", nameof(cdb));
        // A larger request is clamped to the sense area, so 96 becomes 64 and the final copy stays
        // inside Sense.
        senseLength = Math.Min(senseLength, (byte)MAX_SENSE_LENGTH);

        // The data goes through an aligned native buffer, since the adapter may require an
        // alignment a managed array does not have.
        void* buffer = data.Length > 0 ? NativeMemory.AlignedAlloc((nuint)data.Length, DATA_ALIGNMENT) : null;
        try
        {
            var block = new SCSI_PASS_THROUGH_DIRECT_WITH_SENSE();
            // For data in or none the native buffer is zeroed, so bytes the device does not write
            // come back as zero instead of leftover memory.
            if (buffer != null)
            {
                var native = new Span<byte>(buffer, data.Length);
                if (direction == SCSI_IOCTL_DATA_OUT)
                    data.CopyTo(native);
                else
                    native.Clear();
            }

            // Length is the inner structure's size only, without filler or sense.
            block.Sptd.Length = (ushort)sizeof(SCSI_PASS_THROUGH_DIRECT);
            block.Sptd.CdbLength = (byte)cdb.Length;
            block.Sptd.SenseInfoLength = senseLength;
            // With no data the direction is forced to unspecified whatever the caller passed,
            // matching the zero length and null buffer.
            block.Sptd.DataIn = data.Length > 0 ? direction : SCSI_IOCTL_DATA_UNSPECIFIED;
            block.Sptd.DataTransferLength = (uint)data.Length;
            block.Sptd.TimeOutValue = timeoutSeconds;
            block.Sptd.DataBuffer = (IntPtr)buffer;
            block.Sptd.SenseInfoOffset = (uint)Marshal.OffsetOf<SCSI_PASS_THROUGH_DIRECT_WITH_SENSE>(nameof(SCSI_PASS_THROUGH_DIRECT_WITH_SENSE.Sense));
            for (int i = 0; i < cdb.Length; i++)
                block.Sptd.Cdb[i] = cdb[i];

            // The whole block, sense included, is both input and output. Because block is a local,
            // its address stays fixed during the call.
            uint size = (uint)sizeof(SCSI_PASS_THROUGH_DIRECT_WITH_SENSE);
            var pointer = NativeHelper.GetNativePointer(ref block);
            uint returned = 0;
            // On IOCTL failure the result carries empty sense, and the finally still frees the
            // native buffer.
            if (!WinApi.DeviceIoControl(handle.Value, IOCTL_SCSI_PASS_THROUGH_DIRECT, pointer, size, pointer, size, ref returned, IntPtr.Zero))
                return new ScsiResult(false, 0, [], Marshal.GetLastWin32Error());

            // Data goes back to the caller only for data in; for data out the caller's span is
            // left as it was.
            if (buffer != null && direction == SCSI_IOCTL_DATA_IN)
                new Span<byte>(buffer, data.Length).CopyTo(data);

            // All senseLength bytes are copied whether or not the device filled them, and unused
            // bytes keep the zero from block's initialisation.
            var sense = new byte[senseLength];
            for (int i = 0; i < sense.Length; i++)
                sense[i] = block.Sense[i];
            return new ScsiResult(true, block.Sptd.ScsiStatus, sense, 0);
        }
        finally
        {
            if (buffer != null)
                NativeMemory.AlignedFree(buffer);
        }
    }
}
