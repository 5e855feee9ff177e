using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// Turns the words of an <see cref="ATA_IDENTIFY_DEVICE"/> into readable device facts. It covers the
/// NCQ queue depth, the rotation rate, the SATA link capabilities, the supported and enabled device
/// features, the security feature set, sanitize, Host Protected Areas, and Automatic Acoustic
/// Management. It does not touch the drive.
/// </summary>
public static class AtaDriveInfoParser
{
    /// <summary>A rotation rate of 1 marks a solid state drive and is passed through as is.</summary>
    private const int ROTATION_RATE_SOLID_STATE = 1;

    /// <summary>The specific configuration word holds this ID when the device needs a spin-up and the response is incomplete.</summary>
    private const ushort SPIN_UP_REQUIRED_INCOMPLETE = 0x37C8;

    /// <summary>
    /// The specific configuration word holds this ID when the device needs a spin-up but the response
    /// is complete.
    /// </summary>
    private const ushort SPIN_UP_REQUIRED_COMPLETE = 0x738C;

    /// <summary>Bit 2 of word 0 is set when the identify response is incomplete.</summary>
    private const int RESPONSE_INCOMPLETE_BIT = 2;

    /// <summary>The lowest rotation rate, in rpm, that can be reported instead of solid state or unknown.</summary>
    private const int ROTATION_RATE_MIN_RPM = 0x0401;

    /// <summary>The highest rotation rate, in rpm, since the last value is reserved.</summary>
    private const int ROTATION_RATE_MAX_RPM = 0xFFFE;

    /// <summary>1 in the top four bits of the transport major version word says the device speaks the serial transport.</summary>
    private const int SERIAL_TRANSPORT = 0x1;

    /// <summary>When this bit is set in an erase time word, the time uses the extended format.</summary>
    private const int EXTENDED_ERASE_TIME_BIT = 15;

    /// <summary>Mask of the extended erase time, since bit 15 of its word says whether it is present.</summary>
    private const int EXTENDED_ERASE_TIME_MASK = 0x7FFF;

    /// <summary>Mask of an erase time count that fits in eight bits.</summary>
    private const int NORMAL_ERASE_TIME_MASK = 0xFF;

    /// <summary>The spec gives the erase time counts in two minute units.</summary>
    private const int ERASE_TIME_UNIT_MINUTES = 2;

    /// <summary>
    /// Read the parts of an identify response that spell out what the device answers to. Each word is
    /// checked with <see cref="IsReported"/> before it is read, since a field the device does not report
    /// comes back as all zeroes or all ones, and an all-ones word would read as every feature being
    /// turned on.
    /// </summary>
    public static AtaDriveInfo Parse(in ATA_IDENTIFY_DEVICE identify)
    {
        // Each word that goes through the fallback to zero turns every flag read from it false. A
        // word the drive did not report then looks the same as a feature the drive lacks.
        ushort serialAtaCapabilities = IsReported(identify.SerialAtaCapabilities)
            ? identify.SerialAtaCapabilities : (ushort)0;
        ushort serialAtaAdditionalCapabilities = IsReported(identify.SerialAtaAdditionalCapabilities)
            ? identify.SerialAtaAdditionalCapabilities : (ushort)0;
        ushort commandSetSupported1 = IsReported(identify.CommandSetSupported1)
            ? identify.CommandSetSupported1 : (ushort)0;
        ushort commandSetSupported2 = IsReported(identify.CommandSetSupported2)
            ? identify.CommandSetSupported2 : (ushort)0;
        ushort commandSetEnabled1 = IsReported(identify.CommandSetEnabled1)
            ? identify.CommandSetEnabled1 : (ushort)0;
        ushort commandSetEnabled2 = IsReported(identify.CommandSetEnabled2)
            ? identify.CommandSetEnabled2 : (ushort)0;
        // Only the first word of Reserved2 is read here, and only when the array exists and has at
        // least one entry. A null or empty array leaves every trim read-back flag false instead of
        // throwing.
        ushort dataSetManagementFeatures = identify.Reserved2 is { Length: > 0 } && IsReported(identify.Reserved2[0])
            ? identify.Reserved2[0] : (ushort)0;
        ushort sctCommandTransport = IsReported(identify.SctCommandTransport)
            ? identify.SctCommandTransport : (ushort)0;
        ushort securityStatus = IsReported(identify.SecurityStatus)
            ? identify.SecurityStatus : (ushort)0;
        // The three sanitize methods below are only reported together with bit 12, so a method bit
        // that is set while sanitize itself is not set still reads as unsupported.
        ushort multSectorStuff = IsReported(identify.MultSectorStuff)
            ? identify.MultSectorStuff : (ushort)0;
        (int eraseMinutes, bool eraseTimeOpenEnded) =
            ReadEraseTime(identify.TimeReqForSecurityErase);
        (int enhancedEraseMinutes, bool enhancedEraseTimeOpenEnded) =
            ReadEraseTime(identify.TimeReqForEnhancedSecure);

        // IsTrimSupported, QueueDepth, CurrentPowerManagement and SpecificConfiguration are read
        // raw below, without the fallback. An all-ones QueueDepth gives (0x1F & 0xFFFF) + 1 = 32,
        // and an all-ones CurrentPowerManagement gives an ApmLevel of 255.
        return new AtaDriveInfo
        {
            // Drop the padding the drive used to fill the word out with.
            Firmware = identify.CleanFirmware(),

            // Turn a raw rotation word into rpm, solid state, or unknown.
            RotationRate = ReadRotationRate(identify.NominalMediaRotationRate),

            // Report whether SMART was turned on, and whether it works at all, so the dashboard can say both.
            IsSmartSupported = identify.SmartSupported(),
            IsSmartEnabled = identify.SmartEnabled(),

            // Take the newest ATA standard and transport revision the drive reports.
            MajorVersionBit = HighestBit(identify.MajorVersion, 14),
            SataRevisionBit = ReadSataRevisionBit(identify.TransportMajorVersionNumber),

            // Answer the links this drive has, then how many commands it can queue and reorder.
            MaxSataGeneration = HighestOf(serialAtaCapabilities, 3, 2, 1),
            CurrentSataGeneration = (serialAtaAdditionalCapabilities >> 1) & 0x7,
            IsNcqSupported = NativeHelper.CheckBit(serialAtaCapabilities, 8),
            NcqQueueDepth = (identify.QueueDepth & 0x1F) + 1,

            // TRIM is supported when bit 0 of the DATA SET MANAGEMENT word is set.
            IsTrimSupported = IsReported(identify.DataSetManagement)
                && NativeHelper.CheckBit(identify.DataSetManagement, 0),

            // These say whether the trimmed data comes back deterministically and as zeroes.
            IsDeterministicReadAfterTrim = NativeHelper.CheckBit(dataSetManagementFeatures, 14),
            IsZeroesReadAfterTrim = NativeHelper.CheckBit(dataSetManagementFeatures, 5),

            // The features under command sets and features supported and enabled.
            IsWriteCacheSupported = NativeHelper.CheckBit(commandSetSupported1, 5),
            IsWriteCacheEnabled = NativeHelper.CheckBit(commandSetEnabled1, 5),
            IsReadLookAheadSupported = NativeHelper.CheckBit(commandSetSupported1, 6),
            IsReadLookAheadEnabled = NativeHelper.CheckBit(commandSetEnabled1, 6),
            IsPuisSupported = NativeHelper.CheckBit(commandSetSupported2, 5),
            IsPuisEnabled = NativeHelper.CheckBit(commandSetEnabled2, 5),
            IsApmSupported = NativeHelper.CheckBit(commandSetSupported2, 3),
            IsApmEnabled = NativeHelper.CheckBit(commandSetEnabled2, 3),
            ApmLevel = identify.CurrentPowerManagement & NORMAL_ERASE_TIME_MASK,

            // The SCT command transport features.
            IsSctSupported = NativeHelper.CheckBit(sctCommandTransport, 0),
            IsSctErrorRecoveryControlSupported = NativeHelper.CheckBit(sctCommandTransport, 3),
            IsSctFeatureControlSupported = NativeHelper.CheckBit(sctCommandTransport, 4),
            IsSctDataTablesSupported = NativeHelper.CheckBit(sctCommandTransport, 5),

            // The security feature set says the drive can take a password, and whether this one has.
            IsSecuritySupported = identify.IsSecurityUsable(),
            IsSecurityEnabled = NativeHelper.CheckBit(securityStatus, 1),
            IsSecurityLocked = NativeHelper.CheckBit(securityStatus, 2),
            IsSecurityFrozen = NativeHelper.CheckBit(securityStatus, 0) && NativeHelper.CheckBit(securityStatus, 3),
            IsEnhancedEraseSupported = NativeHelper.CheckBit(securityStatus, 5),
            SecurityEraseMinutes = eraseMinutes,
            IsSecurityEraseTimeOpenEnded = eraseTimeOpenEnded,
            EnhancedSecurityEraseMinutes = enhancedEraseMinutes,
            IsEnhancedSecurityEraseTimeOpenEnded = enhancedEraseTimeOpenEnded,

            // The sanitize feature set, and which of its three erase methods the drive offers.
            IsSanitizeSupported = NativeHelper.CheckBit(multSectorStuff, 12),
            IsSanitizeCryptoScrambleSupported =
                NativeHelper.CheckBit(multSectorStuff, 12) && NativeHelper.CheckBit(multSectorStuff, 13),
            IsSanitizeOverwriteSupported =
                NativeHelper.CheckBit(multSectorStuff, 12) && NativeHelper.CheckBit(multSectorStuff, 14),
            IsSanitizeBlockEraseSupported =
                NativeHelper.CheckBit(multSectorStuff, 12) && NativeHelper.CheckBit(multSectorStuff, 15),

            // Host Protected Areas are an optional feature too, so a drive can come up without one.
            IsHpaSupported = NativeHelper.CheckBit(commandSetSupported1, 10),

            // Automatic Acoustic Management spans more than one word, so it gets its own check.
            IsAmaSupported = identify.AMASupported(),

            // Either spin-up ID says the drive is still asking to be spun up.
            IsAwaitingSpinUp = identify.SpecificConfiguration is SPIN_UP_REQUIRED_INCOMPLETE or SPIN_UP_REQUIRED_COMPLETE,
        };
    }

    /// <summary>
    /// Whether a word holds an answer at all. A field the device does not report reads as all zeroes
    /// or all ones, so both count as nothing reported, and a drive that never answers leaves
    /// <see cref="AtaDriveInfo.MajorVersionBit"/> at zero.
    /// </summary>
    private static bool IsReported(ushort word) => word is not 0 and not 0xFFFF;

    /// <summary>
    /// Whether the device says its identify response is incomplete, either through the spin-up ID that
    /// marks an incomplete response or through the incomplete bit of the general configuration word.
    /// </summary>
    public static bool IsIdentifyIncomplete(in ATA_IDENTIFY_DEVICE identify)
        => identify.SpecificConfiguration == SPIN_UP_REQUIRED_INCOMPLETE
            || (IsReported(identify.GeneralConfiguration)
                && NativeHelper.CheckBit(identify.GeneralConfiguration, RESPONSE_INCOMPLETE_BIT));

    /// <summary>Map word 217 onto rpm, solid state, or unknown.</summary>
    private static int ReadRotationRate(ushort word)
        => word switch
        {
            ROTATION_RATE_SOLID_STATE => word,
            < ROTATION_RATE_MIN_RPM or > ROTATION_RATE_MAX_RPM => 0,
            _ => word,
        };

    /// <summary>
    /// The newest bit of the transport major version word, which names the SATA standards the drive
    /// speaks, but only when the serial transport is reported present; otherwise -1.
    /// </summary>
    private static int ReadSataRevisionBit(ushort word)
        => !IsReported(word) || (word >> 12) != SERIAL_TRANSPORT ? -1 : HighestBit((ushort)(word & 0xFFF), 11);

    /// <summary>
    /// Turn a security erase time word into a count of minutes. Bit 15 of the word says whether the
    /// extended format is used, which takes the low fifteen bits instead of the low eight. When the
    /// count is all ones, the time is open ended.
    /// </summary>
    internal static (int Minutes, bool OpenEnded) ReadEraseTime(ushort word)
    {
        // An erase time word of zero or all ones gives 0 minutes and is not open ended, so a
        // caller cannot tell an unreported time from a zero time by the minutes alone.
        if (!IsReported(word))
        {
            return (0, false);
        }

        // Bit 15 chooses the mask, so with the extended format that bit never reaches the count,
        // and without it bits 8 to 14 are dropped.
        int mask = NativeHelper.CheckBit(word, EXTENDED_ERASE_TIME_BIT)
            ? EXTENDED_ERASE_TIME_MASK : NORMAL_ERASE_TIME_MASK;
        int count = word & mask;
        // Example: 0x8005 has bit 15 set, so the mask is 0x7FFF, the count is 5 and the time is 10
        // minutes. 0x00FF gives a count of 255, equal to the mask, so it is open ended and still
        // returns 510 minutes.
        return (count * ERASE_TIME_UNIT_MINUTES, count == mask);
    }

    /// <summary>The highest bit that <paramref name="word"/> has set, or 0 when nothing is reported.</summary>
    private static int HighestBit(ushort word, int highest)
    {
        // This check keeps an all-ones word, which means nothing was reported, from returning the
        // highest index as if every revision were supported.
        if (!IsReported(word))
        {
            return 0;
        }

        // The scan goes from the top down, so the newest revision wins. The highest index is the
        // caller's limit, so bits above it are ignored. MajorVersion uses 14 as its limit, and the
        // transport word uses 11 once its top four bits are masked off.
        for (int bit = highest; bit >= 0; bit--)
        {
            if (NativeHelper.CheckBit(word, bit))
            {
                // The result is a bit index, not a version number. For example, 0x01F0 returns 8.
                return bit;
            }
        }

        // A reported word with no set bit at or below the limit gives 0 here, the same value as an
        // unreported word, so bit 0 being set cannot be told apart from no answer.
        return 0;
    }

    /// <summary>The first bit out of <paramref name="bits"/> that <paramref name="word"/> has set, tried in the given order.</summary>
    private static int HighestOf(ushort word, params int[] bits)
    {
        // The order of the bits decides which one wins. For the SATA generations it is 3, 2, 1, so
        // the fastest link is picked first. Any other order would report a slower generation.
        foreach (int bit in bits)
        {
            if (NativeHelper.CheckBit(word, bit))
            {
                // The result is the bit number, which matches the generation here because
                // generations 1 to 3 sit in bits 1 to 3.
                return bit;
            }
        }

        // This function does not check whether the word was reported. Callers pass an already
        // filtered word, so all ones never reaches it.
        return 0;
    }
}
