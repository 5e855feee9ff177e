/*
 * Decodes a raw ATA IDENTIFY DEVICE structure into cleaned text, feature flags and sizes through
 * extension methods that each read one or more of its words. String fields pass through a regex
 * that deletes unwanted characters and then a trim. Most flags are single-bit tests through
 * NativeHelper.CheckBit, and some first reject a word that reads 0x0000 or 0xFFFF. Sizes build on
 * one another: LogicalSectorSize feeds PhysicalSectorSize and TotalBytes, and SectorCount decides
 * between the 48-bit and 28-bit counts.
 */
using SelmeZa.Domain.Entities.Details;
using System.Text.RegularExpressions;

namespace SelmeZa.Infrastructure.Native.ATA;

public static class AtaIdentifyDeviceExtensions
{
    private const int StandardSectorSize = 512;
    /// <summary>
    /// Bits 15:14 of CommandSetSupported2 must read binary 01 for its other bits to count; with
    /// 0xC000 as the value, the masked result 0xC000 is not 0x4000, so the word is treated as not
    /// valid.
    /// </summary>
    private const ushort CommandSetValidityMask = 0xC000;
    private const ushort CommandSetValid = 0x4000;
    private const int CommandSetSecurityBit = 1;

    public static string CleanModel(this in ATA_IDENTIFY_DEVICE identify)
    {
        return ReplaceNonLatinOrDigitCharacters(identify.Model, " -").Trim();
    }

    public static string CleanSerial(this in ATA_IDENTIFY_DEVICE identify)
    {
        return ReplaceNonLatinOrDigitCharacters(identify.SerialNumber).Trim();
    }

    public static string CleanFirmware(this in ATA_IDENTIFY_DEVICE identify)
    {
        return ReplaceNonLatinOrDigitCharacters(identify.FirmwareRev, " -.").Trim();
    }

    public static string Wwn(this in ATA_IDENTIFY_DEVICE identify)
    {
        // Packs four 16-bit parts into one 64-bit value, with IeeeOui in the top bits and
        // UniqueId1 in the lowest; each part is widened to ulong before shifting so that no bits
        // are lost.
        var wwn = (ulong)identify.IeeeOui << 48
            | (ulong)identify.UniqueId3 << 32
            | (ulong)identify.UniqueId2 << 16
            | identify.UniqueId1;
        // A value of zero is returned as an empty string; any other value becomes 16 zero-padded
        // uppercase hex digits.
        return wwn is 0 ? string.Empty : wwn.ToString("X16");
    }

    public static bool IsSolidState(this in ATA_IDENTIFY_DEVICE identify)
    {
        // Only a rotation rate of exactly 1 counts as solid state; zero and real RPM values both
        // give false.
        return identify.NominalMediaRotationRate is 0x0001;
    }

    public static bool IsPuisModeActive(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.GeneralConfiguration, 2);
    }

    public static bool IsPuisSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetSupported2, 5);
    }

    public static bool SecuritySupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.SecurityStatus, 0);
    }

    public static bool IsSecurityUsable(this in ATA_IDENTIFY_DEVICE identify)
    {
        // When CommandSetSupported2 is not valid, the command-set security bit is ignored and only
        // SecurityStatus decides.
        var securityFeatureSetValid = (identify.CommandSetSupported2 & CommandSetValidityMask) == CommandSetValid;
        return IsWordValid(identify.SecurityStatus) && identify.SecuritySupported() &&
               (!securityFeatureSetValid || NativeHelper.CheckBit(identify.CommandSetSupported1, CommandSetSecurityBit));
    }

    public static bool SecurityEnabled(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.SecurityStatus, 1);
    }

    public static bool SecurityLocked(this in ATA_IDENTIFY_DEVICE identify)
    {
        // Locked and frozen need the supported bit as well, so a stray status bit on a device
        // without security reads as false.
        return identify.SecuritySupported() && NativeHelper.CheckBit(identify.SecurityStatus, 2);
    }

    public static bool SecurityFrozen(this in ATA_IDENTIFY_DEVICE identify)
    {
        return identify.SecuritySupported() && NativeHelper.CheckBit(identify.SecurityStatus, 3);
    }

    public static bool SecurityCountExpired(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.SecurityStatus, 4);
    }

    public static bool EnhancedEraseSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.SecurityStatus, 5);
    }

    public static bool SanitizeSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        // A MultSectorStuff word of 0x0000 or 0xFFFF is taken as not reported, so no sanitize mode
        // is claimed even though 0xFFFF has bit 12 set.
        return IsWordValid(identify.MultSectorStuff) && NativeHelper.CheckBit(identify.MultSectorStuff, 12);
    }

    public static bool SanitizeCryptoScrambleSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return SanitizeSupported(identify) && NativeHelper.CheckBit(identify.MultSectorStuff, 13);
    }

    public static bool SanitizeOverwriteSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return SanitizeSupported(identify) && NativeHelper.CheckBit(identify.MultSectorStuff, 14);
    }

    public static bool SanitizeBlockEraseSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return SanitizeSupported(identify) && NativeHelper.CheckBit(identify.MultSectorStuff, 15);
    }

    public static SanitizeCapabilities GetSanitizeCapabilities(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The early return keeps None when the word is invalid; each helper below checks
        // SanitizeSupported again anyway.
        if (!identify.SanitizeSupported())
        {
            return SanitizeCapabilities.None;
        }
            
        var result = SanitizeCapabilities.None;
        if (identify.SanitizeCryptoScrambleSupported())
            result |= SanitizeCapabilities.CryptoErase;
 
        if (identify.SanitizeBlockEraseSupported())
            result |= SanitizeCapabilities.BlockErase;
 
        if (identify.SanitizeOverwriteSupported())
            result |= SanitizeCapabilities.Overwrite;
 
        return result;
    }

    public static bool HPASupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetSupported1, 10);
    }

    public static bool DCOSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetSupported2, 11);
    }

    public static bool AMASupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The first element of Reserved6 is used as the word that carries this flag.
        return NativeHelper.CheckBit(identify.Reserved6[0], 8);
    }

    public static bool SmartSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetSupported1, 0);
    }

    public static bool SmartEnabled(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetEnabled1, 0);
    }

    public static bool SCTDataTableSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.SctCommandTransport, 5);
    }

    public static bool IsSctLongSectorSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        // Both bit 0 and bit 1 must be set; either one alone gives false.
        return NativeHelper.CheckBit(identify.SctCommandTransport, 0)
               && NativeHelper.CheckBit(identify.SctCommandTransport, 1);
    }

    public static bool IsLba28Supported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.Capabilities1, 9);
    }

    public static bool IsLba48Supported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return NativeHelper.CheckBit(identify.CommandSetSupported2, 10);
    }

    private static bool IsSectorSizeWordValid(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The SectorSize word counts only when bit 14 is set and bit 15 is clear.
        return NativeHelper.CheckBit(identify.SectorSize, 14) && !NativeHelper.CheckBit(identify.SectorSize, 15);
    }

    private static bool IsLogicalSectorSizeSupported(this in ATA_IDENTIFY_DEVICE identify)
    {
        return identify.IsSectorSizeWordValid() && NativeHelper.CheckBit(identify.SectorSize, 12);
    }

    public static int LogicalSectorSize(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The size is stored as a count of 16-bit words, so 2048 words gives 4096 bytes; a zero
        // count or a missing flag falls back to 512.
        return identify.IsLogicalSectorSizeSupported() && identify.WordsPerLogicalSector > 0
            ? (int)identify.WordsPerLogicalSector * 2
            : StandardSectorSize;
    }

    public static int PhysicalSectorSize(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The low four bits are a power-of-two exponent of logical sectors per physical sector:
        // 512 × 2^3 = 4096.
        return (int)(identify.LogicalSectorSize() * Math.Pow(2, identify.SectorSize & 0xF));
    }

    public static long SectorCount(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The 48-bit maximum LBA is used when LBA48 is supported; otherwise the 28-bit
        // TotalAddressableSectors is used.
        return identify.IsLba48Supported() ? (long)identify.MaxUserLba : identify.TotalAddressableSectors;
    }

    public static long TotalBytes(this in ATA_IDENTIFY_DEVICE identify)
    {
        // The sector count times the logical size: 1,000,000 sectors × 512 = 512,000,000 bytes.
        return identify.SectorCount() * identify.LogicalSectorSize();
    }

    public static short[] TrimSupport(this in ATA_IDENTIFY_DEVICE identify)
    {
        var dataSet = identify.DataSetManagement;
        var reserved = identify.Reserved2[0];
        var dataSetTrimSupported = dataSet & 1;
        // Shift binds tighter than &, so this reads (reserved >> 14) & 1, and each of the three
        // entries is 0 or 1.
        var deterministicTrimSupported = reserved >> 14 & 1;
        var trimBitMaskSupported = reserved >> 5 & 1;
        // The order is data-set TRIM, deterministic TRIM, then the bit-5 flag; callers index into
        // it by position.
        return [(short)dataSetTrimSupported, (short)deterministicTrimSupported, (short)trimBitMaskSupported];
    }

    private static bool IsWordValid(ushort word)
    {
        return word != 0x0000 && word != 0xFFFF;
    }

    private static string ReplaceNonLatinOrDigitCharacters(string input, string validCharacters = "")
    {
        if (string.IsNullOrEmpty(input)) return "";
        // Builds a negated character class from ASCII letters, digits and the escaped extras;
        // every match is deleted rather than replaced, so "AB-12_x" with " -" becomes "AB-12x".
        var pattern = @"[^a-zA-Z0-9" + Regex.Escape(validCharacters) + "]";
        return Regex.Replace(input, pattern, "");
    }
}
