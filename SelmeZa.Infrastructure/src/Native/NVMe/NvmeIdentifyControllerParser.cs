/*
 * Decodes the 4096-byte Identify Controller block into an NvmeControllerInfo by reading each field
 * at a fixed byte offset. Each public reader first calls EnsureLength, so no fixed-offset slice
 * can run past the span. Text fields pass through ReadAscii, multi-byte numbers are read
 * little-endian with BinaryPrimitives, and flags are tested with HasBit. ParseSerial and
 * ParseModel reuse Parse's offsets for callers that need only one string.
 */
using System.Buffers.Binary;
using System.Text;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Parses 4096 bytes answered by the NVMe Identify Controller command.
/// </summary>
public static class NvmeIdentifyControllerParser
{
    public const int DataLength = 4096;
    private const int VendorIdOffset = 0x000; // 2 bytes
    private const int SubsystemVendorIdOffset = 0x002; // 2 bytes
    private const int SerialOffset = 0x004; // 20 bytes, ASCII (spaces)
    private const int SerialLength = 20;
    private const int ModelOffset = 0x018; // 40 bytes, ASCII (spaces)
    private const int ModelLength = 40;
    private const int FirmwareRevisionOffset = 0x040; // 8 bytes, ASCII (spaces)
    private const int FirmwareRevisionLength = 8;
    private const int VersionOffset = 0x050; // 4 bytes, little-endian (MJR/MNR/TER)
    private const int OptionalAdminCommandSupportOffset = 0x100; // 2 bytes, little-endian
    /// <summary>
    /// The two host memory buffer fields count units of HostMemoryBufferUnitInBytes, not bytes.
    /// Parse multiplies both out, and a raw preferred size of zero is what makes
    /// SupportsHostMemoryBuffer false.
    /// </summary>
    private const int HostMemoryBufferPreferredSizeOffset = 0x110; // 4 bytes, little-endian
    private const int HostMemoryBufferMinimumSizeOffset = 0x114; // 4 bytes, little-endian
    private const int WarningTemperatureThresholdOffset = 0x10A; // 2 bytes, little-endian
    private const int CriticalTemperatureThresholdOffset = 0x10C; // 2 bytes, little-endian
    private const int TotalCapacityOffset = 0x118; // 16 bytes, little-endian (double uint64)
    private const int UnallocatedCapacityOffset = 0x128; // 16 bytes, little-endian (double uint64)
    private const int SanitizeCapabilitiesOffset = 0x148; // 4 bytes, little-endian
    private const int NamespaceCountOffset = 0x204; // 4 bytes, little-endian
    private const int FormatNvmAttributesOffset = 0x20C; // 1 byte
    private const int VolatileWriteCacheOffset = 0x20D; // 1 byte
    private const int FormatNvmSupportedBit = 1;
    /// <summary>
    /// Bit positions count up from the least significant bit, as HasBit expects.
    /// FormatCryptoEraseBit and BroadcastFormatNotSupportedBit apply to the byte at
    /// FormatNvmAttributesOffset. DeviceSelfTestSupportedBit applies to the two-byte value at
    /// OptionalAdminCommandSupportOffset, and VolatileWriteCachePresentBit to the byte at
    /// VolatileWriteCacheOffset.
    /// </summary>
    private const int FormatCryptoEraseBit = 2;
    private const int BroadcastFormatNotSupportedBit = 3;
    private const int DeviceSelfTestSupportedBit = 4;
    private const int VolatileWriteCachePresentBit = 0;
    /// <summary>
    /// Because this constant is ulong, the uint raw value is widened before the multiply. A raw
    /// value of 5 gives 5 × 4096 = 20480 bytes, and even uint.MaxValue times 4096 fits without
    /// overflow.
    /// </summary>
    private const ulong HostMemoryBufferUnitInBytes = 4096UL; // bytes per unit, 4096 by default

    /// <summary>
    /// Parses Identify Controller data.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of controller data.
    /// </param>
    /// <returns>
    /// <see cref="NvmeControllerInfo"/> object.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// When fewer than <see cref="DataLength"/> bytes are provided.
    /// </exception>
    public static NvmeControllerInfo Parse(ReadOnlySpan<byte> data)
    {
        // Runs before the initializer, so a short span fails with this ArgumentException rather
        // than an out-of-range error from a slice partway through.
        EnsureLength(data);

        // Every property reads its own offset, so the initializers do not depend on each other's
        // order. AcceptsBroadcastFormat negates its bit because a set bit marks broadcast format
        // as not accepted. An attributes byte of 0x08 sets bit 3 and gives false, whereas 0x04
        // gives true and also adds FormatCryptoErase in ParseSanitizeCapabilities.
        return new NvmeControllerInfo
        {
            Model = ReadAscii(data.Slice(ModelOffset, ModelLength)),
            Serial = ReadAscii(data.Slice(SerialOffset, SerialLength)),
            FirmwareRevision = ReadAscii(data.Slice(FirmwareRevisionOffset, FirmwareRevisionLength)),
            Version = ParseVersion(BinaryPrimitives.ReadUInt32LittleEndian(data[VersionOffset..])),
            VendorId = BinaryPrimitives.ReadUInt16LittleEndian(data[VendorIdOffset..]),
            SubsystemVendorId = BinaryPrimitives.ReadUInt16LittleEndian(data[SubsystemVendorIdOffset..]),
            NamespaceCount = BinaryPrimitives.ReadUInt32LittleEndian(data[NamespaceCountOffset..]),
            TotalCapacityInBytes = BinaryPrimitives.ReadUInt64LittleEndian(data[TotalCapacityOffset..]),
            UnallocatedCapacityInBytes = BinaryPrimitives.ReadUInt64LittleEndian(data[UnallocatedCapacityOffset..]),
            WarningTemperatureThreshold =
                BinaryPrimitives.ReadUInt16LittleEndian(data[WarningTemperatureThresholdOffset..]),
            CriticalTemperatureThreshold =
                BinaryPrimitives.ReadUInt16LittleEndian(data[CriticalTemperatureThresholdOffset..]),
            SanitizeCapabilities = ParseSanitizeCapabilities(data),
            AcceptsBroadcastFormat = !HasBit(data[FormatNvmAttributesOffset], BroadcastFormatNotSupportedBit),
            SupportsDeviceSelfTest = HasBit(
                BinaryPrimitives.ReadUInt16LittleEndian(data[OptionalAdminCommandSupportOffset..]),
                DeviceSelfTestSupportedBit),
            SupportsVolatileWriteCache = HasBit(data[VolatileWriteCacheOffset], VolatileWriteCachePresentBit),
            SupportsHostMemoryBuffer =
                BinaryPrimitives.ReadUInt32LittleEndian(data[HostMemoryBufferPreferredSizeOffset..]) != 0,
            HostMemoryBufferPreferredSizeInBytes =
                BinaryPrimitives.ReadUInt32LittleEndian(data[HostMemoryBufferPreferredSizeOffset..]) *
                HostMemoryBufferUnitInBytes,
            HostMemoryBufferMinimumSizeInBytes =
                BinaryPrimitives.ReadUInt32LittleEndian(data[HostMemoryBufferMinimumSizeOffset..]) *
                HostMemoryBufferUnitInBytes
        };
    }

    /// <summary>
    /// Parses Serial.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of controller data.
    /// </param>
    /// <returns>
    /// <see cref="string"/> object.
    /// </returns>
    public static string ParseSerial(ReadOnlySpan<byte> data)
    {
        EnsureLength(data);

        return ReadAscii(data.Slice(SerialOffset, SerialLength));
    }

    /// <summary>
    /// Parses Model.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of controller data.
    /// </param>
    /// <returns>
    /// <see cref="string"/> object.
    /// </returns>
    public static string ParseModel(ReadOnlySpan<byte> data)
    {
        EnsureLength(data);

        return ReadAscii(data.Slice(ModelOffset, ModelLength));
    }

    /// <summary>
    /// Parses the four-byte NVMe version register value.
    /// </summary>
    public static NvmeVersion ParseVersion(uint raw)
    {
        // A zero value is reported as NvmeVersion.Unknown rather than as version 0.0.0.
        if (raw == 0)
        {
            return NvmeVersion.Unknown;
        }

        // For raw 0x00010400 the major number is (ushort)(raw >> 16) = 1, the minor (byte)(raw >>
        // 8) = 4 and the tertiary (byte)raw = 0. The casts discard the higher bits, and the raw
        // value is passed along unchanged.
        return new NvmeVersion((ushort)(raw >> 16), (byte)(raw >> 8), (byte)raw, raw);
    }

    /// <summary>
    /// Merges erase-related support from three separate fields into one flags value. It starts from
    /// None and ORs in one flag per qualifying bit, so any combination can come back and an
    /// all-zero block gives None.
    /// </summary>
    private static SanitizeCapabilities ParseSanitizeCapabilities(ReadOnlySpan<byte> data)
    {
        uint sanitizeCapabilities = BinaryPrimitives.ReadUInt32LittleEndian(data[SanitizeCapabilitiesOffset..]);
        ushort optionalAdminCommandSupport =
            BinaryPrimitives.ReadUInt16LittleEndian(data[OptionalAdminCommandSupportOffset..]);
        byte formatNvmAttributes = data[FormatNvmAttributesOffset];
        var capabilities = SanitizeCapabilities.None;

        if (HasBit(sanitizeCapabilities, 0))
        {
            capabilities |= SanitizeCapabilities.CryptoErase;
        }

        if (HasBit(sanitizeCapabilities, 1))
        {
            capabilities |= SanitizeCapabilities.BlockErase;
        }

        if (HasBit(sanitizeCapabilities, 2))
        {
            capabilities |= SanitizeCapabilities.Overwrite;
        }

        // Bits 31:30 are compared as one two-bit field, so only the value 01 adds the flag.
        // 0x40000000 adds it, while 0xC0000000 (value 11) and 0x80000000 (value 10) do not.
        if (((sanitizeCapabilities >> 30) & 0b11) == 0b01)
        {
            capabilities |= SanitizeCapabilities.NoDeallocateNotRequired;
        }

        if (HasBit(optionalAdminCommandSupport, 1))
        {
            capabilities |= SanitizeCapabilities.FormatNvm;
        }

        // This is the same attributes byte that Parse reads for AcceptsBroadcastFormat, tested at
        // bit 2.
        if (HasBit(formatNvmAttributes, FormatCryptoEraseBit))
        {
            capabilities |= SanitizeCapabilities.FormatCryptoErase;
        }

        return capabilities;
    }

    private static bool HasBit(uint value, int bit) => (value & (1u << bit)) != 0;

    /// <summary>
    /// Cuts at the first NUL, then Trim strips padding from both ends. Forty bytes "ABC" plus 37
    /// spaces give "ABC", and bytes "AB\0CD" give "AB". Encoding.ASCII turns any byte above 0x7F
    /// into '?'.
    /// </summary>
    internal static string ReadAscii(ReadOnlySpan<byte> bytes)
    {
        int end = bytes.IndexOf((byte)0);

        if (end < 0)
        {
            end = bytes.Length;
        }

        return Encoding.ASCII.GetString(bytes[..end]).Trim();
    }

    private static void EnsureLength(ReadOnlySpan<byte> data)
    {
        if (data.Length < DataLength)
        {
            throw new ArgumentException($"Identify Controller data must be at least {DataLength} bytes", nameof(data));
        }
    }
}
