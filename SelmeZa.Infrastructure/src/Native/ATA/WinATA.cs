/*
 * Issues ATA commands to physical drives through the Windows ATA pass-through IOCTL, and falls
 * back to the DFP_RECEIVE_DRIVE_DATA IOCTL for identify data. Each pass-through call builds an
 * ATA_PASS_THROUGH_EX_WITH_BUFFERS and fills the current task file, plus the previous one for
 * 48-bit commands. It passes one pointer as both the input and output buffer, then reads the task
 * files and data buffer back from that same structure. Entry points that take a drive number open
 * a handle for the call and release it before returning, while the DriveIoHandle extension
 * overloads let a caller reuse an open handle. Several operations are tried first with device/head
 * byte 160 and then with 176 (160 | 0x10). Failures come back as null, false or a failure string.
 */
using System.Runtime.InteropServices;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA;

internal static class WinATA
{
    private const int ATA_FLAGS_DATA_IN = 2;
    private const int ATA_FLAGS_DATA_OUT = 4;
    /// <summary>
    /// Every data transfer here is exactly one 512-byte sector. Buffer sizes, copy lengths and
    /// SmartWriteLog's input check all use this value.
    /// </summary>
    private const int SECTOR_SIZE = 512;
    public const int IOCTL_ATA_PASS_THROUGH = 0x4D02C;
    private const int DFP_RECEIVE_DRIVE_DATA = 0x7C088;
    private const ushort ATA_FLAGS_48BIT_COMMAND = 8;
    private const ushort ATA_FLAGS_DRDY_REQUIRED = 1;
    private const byte ATA_STATUS_ERR = 1;
    private const uint SPIN_UP_TIMEOUT_SECONDS = 30;
    private const byte POWER_MODE_STANDBY = 0;
    /// <summary>
    /// Base device/head byte 160. Callers that retry use 160 | 0x10 = 176 as their second target.
    /// </summary>
    private const byte DEVICE_REGISTER = 160;

    /// <summary>
    /// Opens a handle for this one command, delegates to the extension overload, and disposes the
    /// handle on return.
    /// </summary>
    public static bool TrySendExtendedNonData(
        int physicalDriveId,
        byte command,
        ushort feature,
        ushort sectorCount,
        ulong lba,
        uint timeoutSeconds,
        out AtaReturnRegisters registers,
        out string? failure)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        return handle.TrySendExtendedNonData(
            command,
            feature,
            sectorCount,
            lba,
            timeoutSeconds,
            out registers,
            out failure);
    }

    /// <summary>
    /// Sends a no-data 48-bit command and returns the registers the drive reports. The 16-bit
    /// feature and sector count and the 48-bit LBA are split across the two task files: the current
    /// file gets the low bytes and the previous file gets the higher ones.
    /// </summary>
    public static bool TrySendExtendedNonData(
        this DriveIoHandle handle,
        byte command,
        ushort feature,
        ushort sectorCount,
        ulong lba,
        uint timeoutSeconds,
        out AtaReturnRegisters registers,
        out string? failure)
    {
        registers = default;
        failure = null;
        // A handle that failed to open is reported by its stored open error, and no IOCTL is
        // issued.
        if (!handle.IsOpen)
        {
            failure = $"Win32 error {handle.OpenError}";
            return false;
        }

        var ptw = new ATA_PASS_THROUGH_EX_WITH_BUFFERS
        {
            Apt = new ATA_PASS_THROUGH_EX
            {
                Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(),
                AtaFlags = ATA_FLAGS_48BIT_COMMAND | ATA_FLAGS_DRDY_REQUIRED,
                DataTransferLength = 0,
                TimeOutValue = timeoutSeconds
            }
        };
        // With no data phase, the buffer handed to the driver ends where Buf begins. So length is
        // just the header size, and it also serves as the data offset.
        uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
        ptw.Apt.DataBufferOffset = (IntPtr)length;

        // Example: feature 0x1234 and lba 0x123456789ABC give previous features 0x12, sector
        // number 0x56, cyl low 0x34 and cyl high 0x12. They give current features 0x34, sector
        // number 0xBC, cyl low 0x9A and cyl high 0x78. Bits above 47 are dropped by the byte
        // casts.
        ptw.Apt.PreviousTaskFile.bFeaturesReg = (byte)(feature >> 8);
        ptw.Apt.PreviousTaskFile.bSectorCountReg = (byte)(sectorCount >> 8);
        ptw.Apt.PreviousTaskFile.bSectorNumberReg = (byte)(lba >> 24);
        ptw.Apt.PreviousTaskFile.bCylLowReg = (byte)(lba >> 32);
        ptw.Apt.PreviousTaskFile.bCylHighReg = (byte)(lba >> 40);

        ptw.Apt.CurrentTaskFile.bFeaturesReg = (byte)feature;
        ptw.Apt.CurrentTaskFile.bSectorCountReg = (byte)sectorCount;
        ptw.Apt.CurrentTaskFile.bSectorNumberReg = (byte)lba;
        ptw.Apt.CurrentTaskFile.bCylLowReg = (byte)(lba >> 8);
        ptw.Apt.CurrentTaskFile.bCylHighReg = (byte)(lba >> 16);
        ptw.Apt.CurrentTaskFile.bDriveHeadReg = DEVICE_REGISTER;
        ptw.Apt.CurrentTaskFile.bCommandReg = command;

        // The same pointer is used for input and output, so after the call ptw is read for the
        // task files the driver wrote back.
        var param = NativeHelper.GetNativePointer(ref ptw);
        uint br = 0;
        if (!WinApi.DeviceIoControl(handle.Value, IOCTL_ATA_PASS_THROUGH, param, length, param, length, ref br, IntPtr.Zero))
        {
            failure = $"Win32 error {Marshal.GetLastWin32Error()}";
            return false;
        }

        // Both task files go into AtaReturnRegisters. The previous file contributes its sector
        // count, sector number and cylinder bytes.
        var current = ptw.Apt.CurrentTaskFile;
        var previous = ptw.Apt.PreviousTaskFile;
        registers = new AtaReturnRegisters(
            current.bFeaturesReg,
            current.bSectorCountReg,
            current.bSectorNumberReg,
            current.bCylLowReg,
            current.bCylHighReg,
            current.bDriveHeadReg,
            current.bCommandReg,
            true,
            previous.bSectorCountReg,
            previous.bSectorNumberReg,
            previous.bCylLowReg,
            previous.bCylHighReg);
        // An IOCTL that succeeds can still carry a device-reported failure. In that case the
        // method returns false, with registers filled and Describe's text as the failure.
        if (registers.Failed)
        {
            failure = registers.Describe();
            return false;
        }

        return true;
    }

    public static ATA_IDENTIFY_DEVICE? IdentifyDevice(int physicalDriveId)
    {
        return IdentifyDevice(physicalDriveId, out _);
    }

    /// <summary>
    /// Opens its own handle. raw receives the 512 bytes behind the parsed structure, or null when
    /// every attempt fails.
    /// </summary>
    public static ATA_IDENTIFY_DEVICE? IdentifyDevice(int physicalDriveId, out byte[]? raw)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        return handle.IdentifyDevice(out raw);
    }

    /// <summary>
    /// Tries device/head byte 160 and then 176, and each attempt itself falls back from
    /// pass-through to the DFP_RECEIVE_DRIVE_DATA path. So up to four IOCTLs may be issued before
    /// null is returned.
    /// </summary>
    public static ATA_IDENTIFY_DEVICE? IdentifyDevice(this DriveIoHandle handle, out byte[]? raw)
    {
        if (!handle.DoIdentifyDevicePd(DEVICE_REGISTER, out var identify, out raw) &&
            !handle.DoIdentifyDevicePd(DEVICE_REGISTER | 0x10, out identify, out raw))
            return null;
        return identify;
    }

    /// <summary>
    /// The three SMART readers differ only in the feature byte and, for the log read, the sector
    /// number carrying logAddress. Each returns the 512-byte buffer or null.
    /// </summary>
    public static byte[]? SmartReadData(int physicalDriveId)
        => SendSmartCommand(physicalDriveId, 0xD0);
    public static byte[]? SmartReadThresholds(int physicalDriveId)
        => SendSmartCommand(physicalDriveId, 0xD1);
    public static byte[]? SmartReadLog(int physicalDriveId, byte logAddress)
        => SendSmartCommand(physicalDriveId, 0xD5, logAddress);

    /// <summary>
    /// Only the IOCTL result decides whether the next target is tried. Once a call succeeds, its
    /// cylinder bytes go through ToSmartStatus, and any pair other than the two it knows gives null
    /// rather than a retry.
    /// </summary>
    public static bool? SmartReturnStatus(int physicalDriveId)
    {
        foreach (var target in new byte[] { DEVICE_REGISTER, DEVICE_REGISTER | 0x10 })
        {
            if (!TryReadRegisters(
                physicalDriveId,
                target,
                0xB0,
                0xDA,
                0x4F,
                0xC2,
                false,
                out var current,
                out _))
            {
                continue;
            }

            return ToSmartStatus(current.bCylLowReg, current.bCylHighReg);
        }

        return null;
    }

    /// <summary>
    /// Accepts only a non-null 512-byte sector on an Ata or Sata bus, then tries targets 160 and
    /// 176 in turn.
    /// </summary>
    public static bool SmartWriteLog(int physicalDriveId, byte logAddress, byte[] sector, out ushort answer)
    {
        answer = 0;
        if (sector == null || sector.Length != SECTOR_SIZE || !IsDirectlyAttached(physicalDriveId))
            return false;

        foreach (var target in new byte[] { DEVICE_REGISTER, DEVICE_REGISTER | 0x10 })
        {
            if (!TryWriteSector(physicalDriveId, target, logAddress, sector, out var registers))
                continue;
            // answer takes the returned sector count as its low byte and the sector number as its
            // high byte; for example, 0x01 and 0x02 give 0x0201.
            answer = (ushort)(registers.bSectorCountReg | (registers.bSectorNumberReg << 8));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Works only on directly attached drives and uses a 30-second timeout. It succeeds only when
    /// the IOCTL works and the returned command byte has the error bit clear.
    /// </summary>
    public static bool SpinUp(int physicalDriveId)
    {
        return IsDirectlyAttached(physicalDriveId) &&
               TryReadRegisters(physicalDriveId, DEVICE_REGISTER, 0xef, 0x07, 0, 0, false,
                   out var current, out _, SPIN_UP_TIMEOUT_SECONDS) &&
               (current.bCommandReg & ATA_STATUS_ERR) == 0;
    }

    /// <summary>
    /// null means the query could not be made or the drive set the error bit. Otherwise the result
    /// is true exactly when the returned sector count is 0.
    /// </summary>
    public static bool? IsInStandby(int physicalDriveId)
    {
        if (!TryReadRegisters(physicalDriveId, DEVICE_REGISTER, 0xe5, 0, 0, 0, false, out var current, out _) ||
            (current.bCommandReg & ATA_STATUS_ERR) != 0)
            return null;

        return current.bSectorCountReg == POWER_MODE_STANDBY;
    }

    /// <summary>
    /// Reads one 512-byte page using a raw handle, which the finally block closes on every path,
    /// including exceptions.
    /// </summary>
    public static unsafe byte[]? ReadLogExt(int physicalDriveId, byte logAddress, ushort page)
    {
        var handle = WinApi.GetIoCtrlHandle(physicalDriveId);
        // Both zero and -1 count as a failure to open.
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return null;

        try
        {
            var ptw = new ATA_PASS_THROUGH_EX_WITH_BUFFERS
            {
                Apt = new ATA_PASS_THROUGH_EX
                {
                    Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(),
                    TimeOutValue = 2,
                    DataTransferLength = SECTOR_SIZE,
                    AtaFlags = ATA_FLAGS_48BIT_COMMAND | ATA_FLAGS_DATA_IN
                }
            };
            uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
            ptw.Apt.DataBufferOffset = (IntPtr)length;
            // A data-in command needs the header plus a full sector, so the buffer length grows by
            // 512 after the offset is recorded.
            length += SECTOR_SIZE;
            ptw.Apt.CurrentTaskFile.bSectorCountReg = 1;
            ptw.Apt.CurrentTaskFile.bSectorNumberReg = logAddress;
            ptw.Apt.CurrentTaskFile.bCylLowReg = (byte)page;
            ptw.Apt.PreviousTaskFile.bCylHighReg = (byte)(page >> 8);
            ptw.Apt.CurrentTaskFile.bDriveHeadReg = DEVICE_REGISTER;
            ptw.Apt.CurrentTaskFile.bCommandReg = 0x2f;

            var param = NativeHelper.GetNativePointer(ref ptw);
            uint br = 0;
            if (!WinApi.DeviceIoControl(handle, IOCTL_ATA_PASS_THROUGH, param, length, param, length, ref br, IntPtr.Zero))
                return null;
            // If bit 0 of the returned command byte is set, the method returns null and copies no
            // data.
            if ((ptw.Apt.CurrentTaskFile.bCommandReg & 0x01) != 0)
                return null;

            var data = new byte[SECTOR_SIZE];
            Marshal.Copy((IntPtr)ptw.Buf, data, 0, SECTOR_SIZE);
            return data;
        }
        catch { return null; }
        finally { WinApi.SafeCloseHandle(handle); }
    }

    /// <summary>
    /// Only the Ata and Sata bus types count. Any other value from GetBusType makes the write and
    /// spin-up paths refuse.
    /// </summary>
    private static bool IsDirectlyAttached(int physicalDriveId)
    {
        var bus = WinStorageDevice.GetBusType(physicalDriveId);
        return bus is StorageBusType.Ata or StorageBusType.Sata;
    }

    /// <summary>
    /// Sends a data-out command, with the caller's sector copied into Buf before the call.
    /// registers receive the returned current task file even when the error bit is set, but the
    /// result is then false.
    /// </summary>
    private static unsafe bool TryWriteSector(int physicalDriveId, byte target, byte logAddress, byte[] sector, out IDEREGS registers)
    {
        registers = default;
        var handle = WinApi.GetIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return false;
        try
        {
            var ptw = new ATA_PASS_THROUGH_EX_WITH_BUFFERS
            {
                Apt = new ATA_PASS_THROUGH_EX
                {
                    Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(),
                    TimeOutValue = 2,
                    DataTransferLength = SECTOR_SIZE,
                    AtaFlags = ATA_FLAGS_DATA_OUT
                }
            };
            uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
            ptw.Apt.DataBufferOffset = (IntPtr)length;
            length += SECTOR_SIZE;
            Marshal.Copy(sector, 0, (IntPtr)ptw.Buf, SECTOR_SIZE);
            ptw.Apt.CurrentTaskFile.bFeaturesReg = 0xD6;
            ptw.Apt.CurrentTaskFile.bSectorCountReg = 1;
            ptw.Apt.CurrentTaskFile.bSectorNumberReg = logAddress;
            ptw.Apt.CurrentTaskFile.bCylLowReg = 0x4F;
            ptw.Apt.CurrentTaskFile.bCylHighReg = 0xC2;
            ptw.Apt.CurrentTaskFile.bDriveHeadReg = target;
            ptw.Apt.CurrentTaskFile.bCommandReg = 0xb0;

            var param = NativeHelper.GetNativePointer(ref ptw);
            uint br = 0;
            if (!WinApi.DeviceIoControl(handle, IOCTL_ATA_PASS_THROUGH, param, length, param, length, ref br, IntPtr.Zero))
                return false;

            registers = ptw.Apt.CurrentTaskFile;
            return (registers.bCommandReg & ATA_STATUS_ERR) == 0;
        }
        catch { return false; }
        finally { WinApi.SafeCloseHandle(handle); }
    }

    /// <summary>
    /// Maps the two returned cylinder bytes to a status: (0x4F, 0xC2) gives true, (0xF4, 0x2C)
    /// gives false, and any other pair gives null.
    /// </summary>
    public static bool? ToSmartStatus(byte cylLow, byte cylHigh)
    {
        return (cylLow, cylHigh) switch
        {
            (0x4F, 0xC2) => true,
            (0xF4, 0x2C) => false,
            _ => null
        };
    }

    /// <summary>
    /// The retry with 176 ignores its return value, because data stays null when that attempt also
    /// fails; null therefore means both targets failed.
    /// </summary>
    private static byte[]? SendSmartCommand(int physicalDriveId, byte smartFeature, byte sectorNumber = 0)
    {
        if (SendAtaCommandPd(physicalDriveId, DEVICE_REGISTER, 0xB0, smartFeature, 1,
                0x4F,
                0xC2,
                out _, out var data, sectorNumber))
            return data;

        SendAtaCommandPd(physicalDriveId, DEVICE_REGISTER | 0x10, 0xB0, smartFeature, 1,
            0x4F,
            0xC2,
            out _, out data, sectorNumber);
        return data;
    }

    /// <summary>
    /// Follows the same two-target pattern as SendSmartCommand, with command 0xB1 and feature 0xC2.
    /// Returns the 512-byte buffer or null.
    /// </summary>
    public static byte[]? ReadDco(int physicalDriveId)
    {
        if (SendAtaCommandPd(physicalDriveId, DEVICE_REGISTER, 0xB1, 0xC2, 1, 0, 0, out _, out var data, 0))
            return data;

        SendAtaCommandPd(physicalDriveId, DEVICE_REGISTER | 0x10, 0xB1, 0xC2, 1, 0, 0, out _, out data, 0);
        return data;
    }

    /// <summary>
    /// Picks main command 0x27 with the 48-bit flag, or 0xF8 without it.
    /// </summary>
    public static ulong? ReadNativeMaxAddress(int physicalDriveId, bool isLba48)
        => ReadMaxAddressRegisters(physicalDriveId, isLba48 ? (byte)0x27 : (byte)0xF8, 0, isLba48);

    public static ulong? ReadAccessibleMaxAddress(int physicalDriveId)
        => ReadMaxAddressRegisters(physicalDriveId, 0x78, 0, true);

    /// <summary>
    /// Tries target 0x40 then 0x50 for 48-bit, or 0xE0 then 0xF0 otherwise. Returns null only when
    /// both attempts fail or report an error.
    /// </summary>
    private static ulong? ReadMaxAddressRegisters(int physicalDriveId, byte main, byte sub, bool is48Bit)
    {
        byte first = is48Bit ? (byte)0x40 : (byte)0xE0;
        byte second = is48Bit ? (byte)0x50 : (byte)0xF0;
        if (TryReadMaxAddressRegisters(physicalDriveId, first, main, sub, is48Bit, out var lba))
            return lba;
        if (TryReadMaxAddressRegisters(physicalDriveId, second, main, sub, is48Bit, out lba))
            return lba;
        return null;
    }

    private static bool TryReadMaxAddressRegisters(int physicalDriveId, byte target, byte main, byte sub, bool is48Bit, out ulong lba)
    {
        lba = 0;
        if (!TryReadRegisters(physicalDriveId, target, main, sub, 0, 0, is48Bit, out var current, out var previous) ||
            (current.bCommandReg & ATA_STATUS_ERR) != 0)
            return false;

        // Example: current sector number 0x56, cyl low 0x34 and cyl high 0x12 give 0x123456.
        // Without 48-bit, a device/head byte of 0xE7 adds 0x7 << 24, giving 0x07123456. With
        // 48-bit, the previous file's three bytes fill bits 24 to 47 instead.
        lba = current.bSectorNumberReg |
              ((ulong)current.bCylLowReg << 8) |
              ((ulong)current.bCylHighReg << 16);
        if (is48Bit)
        {
            lba |= ((ulong)previous.bSectorNumberReg << 24) |
                   ((ulong)previous.bCylLowReg << 32) |
                   ((ulong)previous.bCylHighReg << 40);
        }
        else
        {
            lba |= (ulong)(current.bDriveHeadReg & 0x0F) << 24;
        }

        return true;
    }

    /// <summary>
    /// Issues one no-data command and returns both task files, with timeoutSeconds defaulting to 2.
    /// It returns true whenever the IOCTL succeeds, whatever the error bit; SpinUp, IsInStandby and
    /// TryReadMaxAddressRegisters test that bit afterwards. Exceptions and IOCTL failure both yield
    /// false with default registers.
    /// </summary>
    private static bool TryReadRegisters(
        int physicalDriveId,
        byte target,
        byte main,
        byte sub,
        byte cylLow,
        byte cylHigh,
        bool is48Bit,
        out IDEREGS current,
        out IDEREGS previous,
        uint timeoutSeconds = 2)
    {
        current = default;
        previous = default;
        var handle = WinApi.GetIoCtrlHandle(physicalDriveId);
        if (handle == IntPtr.Zero || handle == new IntPtr(-1)) return false;
        try
        {
            var ptw = new ATA_PASS_THROUGH_EX_WITH_BUFFERS
            {
                Apt = new ATA_PASS_THROUGH_EX { Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(), TimeOutValue = timeoutSeconds, DataTransferLength = 0, AtaFlags = is48Bit ? ATA_FLAGS_48BIT_COMMAND : (ushort)0 }
            };
            uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
            ptw.Apt.DataBufferOffset = (IntPtr)length;
            ptw.Apt.CurrentTaskFile.bFeaturesReg = sub;
            ptw.Apt.CurrentTaskFile.bCylLowReg = cylLow;
            ptw.Apt.CurrentTaskFile.bCylHighReg = cylHigh;
            ptw.Apt.CurrentTaskFile.bDriveHeadReg = target;
            ptw.Apt.CurrentTaskFile.bCommandReg = main;

            var param = NativeHelper.GetNativePointer(ref ptw);
            uint br = 0;
            if (!WinApi.DeviceIoControl(handle, IOCTL_ATA_PASS_THROUGH, param, length, param, length, ref br, IntPtr.Zero))
                return false;

            current = ptw.Apt.CurrentTaskFile;
            previous = ptw.Apt.PreviousTaskFile;
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            WinApi.SafeCloseHandle(handle);
        }
    }

    /// <summary>
    /// Tries the pass-through command first and, if it fails, the DFP_RECEIVE_DRIVE_DATA path. The
    /// strings are passed to ChangeStringsByteOrder only on success, so a failed call leaves
    /// identify at its default.
    /// </summary>
    private static bool DoIdentifyDevicePd(
        this DriveIoHandle handle,
        byte target,
        out ATA_IDENTIFY_DEVICE identify,
        out byte[]? raw)
    {
        if (!handle.SendAtaCommandPd(target, 0xEC, 0, 0, 0, 0, out identify, out raw) &&
            !handle.DoIdentifyDevicePd2(target, out identify, out raw))
        {
            identify = default;
            return false;
        }

        identify.ChangeStringsByteOrder();
        return true;
    }

    private static bool SendAtaCommandPd(int physicalDriveId, byte target, byte main, byte sub, byte param, byte cylLow, byte cylHigh, out ATA_IDENTIFY_DEVICE identify, out byte[]? raw, byte sectorNumber = 0)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        return handle.SendAtaCommandPd(target, main, sub, param, cylLow, cylHigh, out identify, out raw, sectorNumber);
    }

    /// <summary>
    /// Generic data-in command that returns one 512-byte sector, without the 48-bit flag. Success
    /// needs both the IOCTL and a clear error bit, and only then is the buffer parsed as
    /// ATA_IDENTIFY_DEVICE and copied into raw. Otherwise identify stays default and raw stays
    /// null, and any exception yields false.
    /// </summary>
    private static unsafe bool SendAtaCommandPd(this DriveIoHandle handle, byte target, byte main, byte sub, byte param, byte cylLow, byte cylHigh, out ATA_IDENTIFY_DEVICE identify, out byte[]? raw, byte sectorNumber = 0)
    {
        uint dataLength = SECTOR_SIZE;
        bool success = false;
        identify = default;
        raw = null;
        try
        {
            uint returned = 0;
            if (!handle.IsOpen) return false;

            ATA_PASS_THROUGH_EX_WITH_BUFFERS ptw = new()
            {
                Apt = new ATA_PASS_THROUGH_EX()
                {
                    Length = (ushort)Marshal.SizeOf<ATA_PASS_THROUGH_EX>(),
                    TimeOutValue = 2,
                    DataTransferLength = dataLength,
                    AtaFlags = ATA_FLAGS_DATA_IN
                }
            };
            uint length = (uint)Marshal.OffsetOf<ATA_PASS_THROUGH_EX_WITH_BUFFERS>(nameof(ATA_PASS_THROUGH_EX_WITH_BUFFERS.Buf));
            ptw.Apt.DataBufferOffset = (nint)length;
            ptw.Buf[0] = 0xCF;
            // The buffer length covers the header plus the sector, so the driver can write the
            // data back into Buf.
            length += dataLength;

            ptw.Apt.CurrentTaskFile.bFeaturesReg = sub;
            ptw.Apt.CurrentTaskFile.bSectorCountReg = param;
            ptw.Apt.CurrentTaskFile.bSectorNumberReg = sectorNumber;
            ptw.Apt.CurrentTaskFile.bCylLowReg = cylLow;
            ptw.Apt.CurrentTaskFile.bCylHighReg = cylHigh;
            ptw.Apt.CurrentTaskFile.bDriveHeadReg = target;
            ptw.Apt.CurrentTaskFile.bCommandReg = main;

            var param2 = NativeHelper.GetNativePointer(ref ptw);
            success = WinApi.DeviceIoControl(handle.Value, IOCTL_ATA_PASS_THROUGH, param2, length, param2, length, ref returned, IntPtr.Zero);
            Marshal.GetLastWin32Error();
            success = success && (ptw.Apt.CurrentTaskFile.bCommandReg & ATA_STATUS_ERR) == 0;
            if (success)
            {
                identify = Marshal.PtrToStructure<ATA_IDENTIFY_DEVICE>((IntPtr)ptw.Buf);
                raw = new byte[dataLength];
                Marshal.Copy((IntPtr)ptw.Buf, raw, 0, (int)dataLength);
            }
        }
        catch { return false; }
        return success;
    }

    /// <summary>
    /// Opens its own handle for a single call of the DFP_RECEIVE_DRIVE_DATA path.
    /// </summary>
    public static bool DoIdentifyDevicePd2(int physicalDriveId, byte target, out ATA_IDENTIFY_DEVICE identify, out byte[]? raw)
    {
        using var handle = DriveIoHandle.Open(physicalDriveId);
        return handle.DoIdentifyDevicePd2(target, out identify, out raw);
    }

    /// <summary>
    /// Sends SENDCMDINPARAMS through DFP_RECEIVE_DRIVE_DATA into a separate IDENTIFY_DEVICE_OUTDATA
    /// buffer. Success rests on the IOCTL's return alone, and the 512 bytes are read from the
    /// output's bBuffer.
    /// </summary>
    private static unsafe bool DoIdentifyDevicePd2(this DriveIoHandle handle, byte target, out ATA_IDENTIFY_DEVICE identify, out byte[]? raw)
    {
        identify = default;
        raw = null;
        var success = false;
        try
        {
            if (!handle.IsOpen) return false;

            SENDCMDINPARAMS iNParams = new()
            {
                irDriveRegs = new IDEREGS
                {
                    bCommandReg = 0xEC,
                    bSectorCountReg = 1,
                    bSectorNumberReg = 1,
                    bDriveHeadReg = target
                },
                cBufferSize = SECTOR_SIZE,
            };
            IDENTIFY_DEVICE_OUTDATA outParams = default;
            uint returned = 0;
            success = WinApi.DeviceIoControl(handle.Value, DFP_RECEIVE_DRIVE_DATA,
                NativeHelper.GetNativePointer(ref iNParams), (uint)Marshal.SizeOf<SENDCMDINPARAMS>(),
                NativeHelper.GetNativePointer(ref outParams), (uint)Marshal.SizeOf<IDENTIFY_DEVICE_OUTDATA>(),
                ref returned, IntPtr.Zero);
            if (success)
            {
                identify = Marshal.PtrToStructure<ATA_IDENTIFY_DEVICE>((IntPtr)outParams.SendCmdOutParam.bBuffer);
                raw = new byte[SECTOR_SIZE];
                Marshal.Copy((IntPtr)outParams.SendCmdOutParam.bBuffer, raw, 0, SECTOR_SIZE);
            }
        }
        catch
        {
            return false;
        }
        return success;
    }
}
