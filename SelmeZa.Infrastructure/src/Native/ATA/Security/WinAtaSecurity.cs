using System.Runtime.InteropServices;
using System.Text;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.ATA.Security;

/// <summary>
/// The ATA security commands (ACS): SET PASSWORD F1h, UNLOCK F2h, ERASE PREPARE F3h, ERASE UNIT
/// F4h and DISABLE PASSWORD F6h, sent through IOCTL_ATA_PASS_THROUGH. Every command but ERASE
/// PREPARE carries one 512-byte sector: the control word, then the 32-byte password.
/// </summary>
internal static partial class WinAtaSecurity
{
    private const int SECTOR_SIZE = 512;
    private const int PASSWORD_OFFSET = 2;
    private const int PASSWORD_LENGTH = 32;

    // Control word bits: bit 0 compares the master password, bit 1 asks for the enhanced erase.
    private const ushort IDENTIFIER_USER = 0x0000;
    private const ushort ENHANCED_ERASE = 0x0002;

    public static byte OpcodeOf(AtaSecurityOperation operation) => operation switch
    {
        AtaSecurityOperation.SetPassword => 0xF1,
        AtaSecurityOperation.Unlock => 0xF2,
        AtaSecurityOperation.ErasePrepare => 0xF3,
        AtaSecurityOperation.EraseUnit => 0xF4,
        AtaSecurityOperation.DisablePassword => 0xF6,
        _ => throw new ArgumentOutOfRangeException(nameof(operation), operation, null),
    };

    /// <summary>
    /// The data sector of a command, null for ERASE PREPARE, which carries none. The user password
    /// goes in as its ASCII bytes, zero padded; SET PASSWORD leaves the master password capability
    /// at High.
    /// </summary>
    public static byte[]? BuildSector(AtaSecurityOperation operation, SecureEraseMode mode, string password)
    {
        if (operation == AtaSecurityOperation.ErasePrepare)
            return null;

        var sector = new byte[SECTOR_SIZE];
        ushort control = IDENTIFIER_USER;
        if (operation == AtaSecurityOperation.EraseUnit && mode == SecureEraseMode.Enhanced)
            control |= ENHANCED_ERASE;
        BitConverter.TryWriteBytes(sector.AsSpan(0, 2), control);
        var bytes = Encoding.ASCII.GetBytes(password ?? string.Empty);
        bytes.AsSpan(0, Math.Min(bytes.Length, PASSWORD_LENGTH)).CopyTo(sector.AsSpan(PASSWORD_OFFSET));
        return sector;
    }

    public static unsafe bool TrySend(DriveIoHandle handle, AtaSecurityOperation operation, SecureEraseMode mode, string password, uint timeoutSeconds, out string failure)
    {
        if (!handle.IsOpen)
            return Fail(out failure, $"Win32 error {handle.OpenError}");

        var sector = BuildSector(operation, mode, password);
        var ptw = new ATA_PASS_THROUGH_EX_WITH_BUFFERS
        {
            Apt = new ATA_PASS_THROUGH_EX
            {
                Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(),
                AtaFlags = (ushort)(ATA_FLAGS_DRDY_REQUIRED | (sector is null ? 0 : ATA_FLAGS_DATA_OUT)),
                DataTransferLength = sector is null ? 0u : SECTOR_SIZE,
                TimeOutValue = timeoutSeconds,
            }
        };
        uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
        ptw.Apt.DataBufferOffset = (IntPtr)length;
        if (sector is not null)
        {
            Marshal.Copy(sector, 0, (IntPtr)ptw.Buf, SECTOR_SIZE);
            length += SECTOR_SIZE;
            ptw.Apt.CurrentTaskFile.bSectorCountReg = 1;
        }
        ptw.Apt.CurrentTaskFile.bDriveHeadReg = DEVICE_REGISTER;
        ptw.Apt.CurrentTaskFile.bCommandReg = OpcodeOf(operation);

        var param = NativeHelper.GetNativePointer(ref ptw);
        uint returned = 0;
        if (!WinApi.DeviceIoControl(handle.Value, WinATA.IOCTL_ATA_PASS_THROUGH, param, length, param, length, ref returned, IntPtr.Zero))
            return Fail(out failure, $"Win32 error {Marshal.GetLastWin32Error()}");

        var status = ptw.Apt.CurrentTaskFile.bCommandReg;
        var error = ptw.Apt.CurrentTaskFile.bFeaturesReg;
        if ((status & STATUS_ERROR_BIT) != 0)
        {
            return Fail(out failure, (error & ERROR_ABORT_BIT) != 0
                ? $"the drive aborted the command, status 0x{status:X2}, error 0x{error:X2}"
                : $"the drive failed the command, status 0x{status:X2}, error 0x{error:X2}");
        }

        failure = null;
        return true;
    }
}
