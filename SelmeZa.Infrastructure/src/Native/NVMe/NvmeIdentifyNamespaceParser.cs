using System.Buffers;
using System.Buffers.Binary;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// Parses 4096 bytes answered by the NVMe Identify Namespace command (data structure).
/// </summary>
public static class NvmeIdentifyNamespaceParser
{
    /// <summary>
    /// Only the first 0x180 bytes, the header and the 64 LBA format entries, are read, but the full
    /// structure length is still required.
    /// </summary>
    public const int DataLength = 4096;
    private const int SizeOffset = 0x000; // 8 bytes, little-endian (NSZE)
    private const int CapacityOffset = 0x008; // 8 bytes, little-endian (NCAP)
    private const int UsedOffset = 0x010; // 8 bytes, little-endian (NUSE)
    private const int FeaturesOffset = 0x018; // 1 byte (NSFEAT)
    private const int LbaFormatCountOffset = 0x019; // 1 byte (NLBAF)
    private const int FormattedLbaSizeOffset = 0x01A; // 1 byte (FLBAS)
    private const int DataProtectionSettingsOffset = 0x01D; // 1 byte (DPS)
    private const int FormatProgressIndicatorOffset = 0x020; // 1 byte (FPI)
    private const int NamespaceGuidOffset = 0x068; // 16 bytes
    private const int NamespaceGuidLength = 16;
    private const int Eui64Offset = 0x078; // 8 bytes
    private const int Eui64Length = 8;
    private const int LbaFormatsOffset = 0x080; // 64 entries × 4 bytes
    private const int LbaFormatLength = 4;
    private const int MaxLbaFormats = 64;
    private const int ThinProvisioningBit = 0;
    private const int MetadataAtEndOfLbaBit = 4;
    private const int ProtectionInFirstBytesBit = 3;
    private const int FormatProgressSupportedBit = 7;
    private const int FormatProgressRemainingMask = 0x7F;
    private const int PercentComplete = 100;
    private const int FourKiloBytes = 4096;

    /// <summary>
    /// Parses Identify Namespace data.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of namespace data.
    /// </param>
    /// <param name="namespaceId">
    /// ID of this namespace.
    /// </param>
    /// <returns>
    /// <see cref="NvmeNamespaceInfo"/> object.
    /// </returns>
    public static NvmeNamespaceInfo Parse(ReadOnlySpan<byte> data, uint namespaceId)
    {
        // The active format index must be read before its entry is decoded, because the sector and
        // metadata sizes come from that entry.
        EnsureLength(data);
        // An index of 64 or more cannot occur, since the index has at most 6 bits; ReadLbaFormat
        // guards against it anyway.
        int lbaFormatIndex = ReadActiveFormatIndex(data);
        var (logicalSectorSize, metadataSize) = ReadLbaFormat(data, lbaFormatIndex);

        return new NvmeNamespaceInfo
        {
            Id = namespaceId,
            SizeInLbas = BinaryPrimitives.ReadUInt64LittleEndian(data[SizeOffset..]),
            CapacityInLbas = BinaryPrimitives.ReadUInt64LittleEndian(data[CapacityOffset..]),
            UsedInLbas = BinaryPrimitives.ReadUInt64LittleEndian(data[UsedOffset..]),
            LbaFormatIndex = lbaFormatIndex,
            LogicalSectorSize = logicalSectorSize,
            MetadataSize = metadataSize,
            IsThinProvisioned = (data[FeaturesOffset] & 1 << ThinProvisioningBit) != 0,
            MetadataAsExtendedLba = HasBit(data[FormattedLbaSizeOffset], MetadataAtEndOfLbaBit),
            ProtectionType = data[DataProtectionSettingsOffset] & 0x7,
            ProtectionInFirstBytes = HasBit(data[DataProtectionSettingsOffset], ProtectionInFirstBytesBit),
            FormatProgressPercent = ReadFormatProgressPercent(data[FormatProgressIndicatorOffset]),
            Nguid = ReadHexId(data.Slice(NamespaceGuidOffset, NamespaceGuidLength)),
            Eui64 = ReadHexId(data.Slice(Eui64Offset, Eui64Length))
        };
    }

    /// <summary>
    /// Determines whether the namespace can be reformatted to a 4096-byte sector.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of namespace data.
    /// </param>
    /// <returns>
    /// <c>true</c> when the namespace is not on a 4096-byte sector yet and a 4096-byte LBA format is supported.
    /// </returns>
    public static bool Supports4KFormat(ReadOnlySpan<byte> data)
    {
        EnsureLength(data);

        // A namespace already on a 4096-byte sector needs no reformat
        if (ReadLbaFormat(data, ReadActiveFormatIndex(data)).LogicalSectorSize == FourKiloBytes)
        {
            return false;
        }

        // NLBAF is zero-based, so a value of 3 means four formats. It is capped at 64 because
        // entries past index 63 lie outside the format table.
        int lbaFormatCount = Math.Min(data[LbaFormatCountOffset] + 1, MaxLbaFormats);

        for (int index = 0; index < lbaFormatCount; index++)
        {
            // Any supported entry qualifies, including one that also carries metadata; only the
            // data sector size is compared.
            if (ReadLbaFormat(data, index).LogicalSectorSize == FourKiloBytes)
            {
                return true;
            }
        }

        return false;
    }

    private static int ReadActiveFormatIndex(ReadOnlySpan<byte> data)
    {
        byte formattedLbaSize = data[FormattedLbaSizeOffset];

        // FLBAS keeps the low 4 index bits in bits 3:0 and the high 2 bits in bits 6:5. For
        // example, 0x21 yields 1 | (1 << 4) = 17.
        return (formattedLbaSize & 0b1111) | ((formattedLbaSize >> 5) & 0b11) << 4;
    }

    private static (int LogicalSectorSize, int MetadataSize) ReadLbaFormat(ReadOnlySpan<byte> data, int index)
    {
        // An out-of-range index yields (0, 0) rather than throwing, so callers see a sector size
        // of 0.
        if (index < 0 || index >= MaxLbaFormats)
        {
            return (0, 0);
        }

        ReadOnlySpan<byte> format = data.Slice(LbaFormatsOffset + (index * LbaFormatLength), LbaFormatLength);
        ushort metadataSize = BinaryPrimitives.ReadUInt16LittleEndian(format);
        byte logicalBlockSizeExponent = format[2];
        // LBADS is a power-of-two exponent, so 9 gives 512 and 12 gives 4096. An exponent of 0
        // means the entry is unused, and 32 or more would overflow int, so both map to 0.
        int logicalSectorSize = logicalBlockSizeExponent is > 0 and < 32 ? 1 << logicalBlockSizeExponent : 0;

        return (logicalSectorSize, metadataSize);
    }

    /// <summary>
    /// An all-zero NGUID or EUI64 means the identifier was not reported, so it is returned as an
    /// empty string instead of zeros.
    /// </summary>
    private static string ReadHexId(ReadOnlySpan<byte> id) => id.ContainsAnyExcept((byte)0)
        ? Convert.ToHexString(id)
        : string.Empty;

    /// <summary>
    /// Bit 7 means progress is reported, and bits 6:0 hold the percent still remaining. A remaining
    /// value of 0 returns null, so no format in progress and no report look the same. For example,
    /// 0x9E has 30 remaining, which gives 70.
    /// </summary>
    private static int? ReadFormatProgressPercent(byte formatProgressIndicator)
    {
        if (!HasBit(formatProgressIndicator, FormatProgressSupportedBit))
        {
            return null;
        }

        int remaining = formatProgressIndicator & FormatProgressRemainingMask;

        // This assumes remaining is at most 100. The 7-bit mask allows up to 127, which would
        // yield a negative percent.
        return remaining == 0 ? null : PercentComplete - remaining;
    }

    private static bool HasBit(byte value, int bit) => (value & 1 << bit) != 0;

    private static void EnsureLength(ReadOnlySpan<byte> data)
    {
        if (data.Length < DataLength)
        {
            throw new ArgumentException($"Identify Namespace data must be at least {DataLength} bytes", nameof(data));
        }
    }
}
