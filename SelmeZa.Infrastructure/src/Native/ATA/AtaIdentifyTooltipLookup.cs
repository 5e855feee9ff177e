/*
 * Resolves tooltip text for fields of an ATA IDENTIFY data block by returning string properties of
 * Common.Properties.AtaIdentifyTooltips. ForWord picks the text for a whole word or word group
 * from its word index. ForBits picks the text for a named bit field: a few generic field names map
 * to shared texts, and any other name is looked up by the word index and the field's highest bit
 * through ForBit. The class holds no state and makes no calls beyond the property reads, so the
 * methods can be called in any order and from any thread. Each lookup yields null when no entry
 * matches.
 */
namespace SelmeZa.Infrastructure.Native.ATA;

/// <summary>
/// Only static pure lookups live here: there are no fields, caches or initialization order to keep,
/// and adding a tooltip means adding one switch arm plus the matching property on the tooltip
/// class.
/// </summary>
internal static class AtaIdentifyTooltipLookup
{
    /// <summary>
    /// Returns the tooltip for one word index, or null when the index has no entry. Multi-word
    /// groups are keyed only by their first word, so each group has exactly one matching index. For
    /// example, 10 returns Words10_19 while 11 through 19 return null, and 60 returns Words60_61
    /// while 61 returns null. A caller that walks every word therefore gets a group tooltip once,
    /// at the group's start. Indexes below 0 or above 255, and gaps such as 1, 3 or 94, also fall
    /// to null. Callers must be ready for a null result even though the declared return type is
    /// string.
    /// </summary>
    public static string ForWord(int word)
    {
        // Every arm is a constant or an or-pattern of constants, and no index appears twice, so
        // arm order does not change the result. The compiler rejects an arm whose pattern is
        // already covered by earlier arms, so a duplicated index fails to build rather than being
        // silently ignored. Words 82, 83, 84 and 119 deliberately share SupportedCommands, and
        // words 85, 86, 87 and 120 share EnabledCommands, so all supported-feature words show one
        // text and all enabled-feature words show another. Word 129 returns the same
        // VendorSpecific text that ForBits gives a field named "Vendor specific".
        return word switch
        {
            0 => Common.Properties.AtaIdentifyTooltips.Word0,
            2 => Common.Properties.AtaIdentifyTooltips.Word2,
            10 => Common.Properties.AtaIdentifyTooltips.Words10_19,
            23 => Common.Properties.AtaIdentifyTooltips.Words23_26,
            27 => Common.Properties.AtaIdentifyTooltips.Words27_46,
            47 => Common.Properties.AtaIdentifyTooltips.Word47,
            48 => Common.Properties.AtaIdentifyTooltips.Word48,
            49 => Common.Properties.AtaIdentifyTooltips.Word49,
            50 => Common.Properties.AtaIdentifyTooltips.Word50,
            53 => Common.Properties.AtaIdentifyTooltips.Word53,
            59 => Common.Properties.AtaIdentifyTooltips.Word59,
            60 => Common.Properties.AtaIdentifyTooltips.Words60_61,
            63 => Common.Properties.AtaIdentifyTooltips.Word63,
            64 => Common.Properties.AtaIdentifyTooltips.Word64,
            65 => Common.Properties.AtaIdentifyTooltips.Word65,
            66 => Common.Properties.AtaIdentifyTooltips.Word66,
            67 => Common.Properties.AtaIdentifyTooltips.Word67,
            68 => Common.Properties.AtaIdentifyTooltips.Word68,
            69 => Common.Properties.AtaIdentifyTooltips.Word69,
            75 => Common.Properties.AtaIdentifyTooltips.Word75,
            76 => Common.Properties.AtaIdentifyTooltips.Word76,
            77 => Common.Properties.AtaIdentifyTooltips.Word77,
            78 => Common.Properties.AtaIdentifyTooltips.Word78,
            79 => Common.Properties.AtaIdentifyTooltips.Word79,
            80 => Common.Properties.AtaIdentifyTooltips.Word80,
            81 => Common.Properties.AtaIdentifyTooltips.Word81,
            82 or 83 or 84 or 119 => Common.Properties.AtaIdentifyTooltips.SupportedCommands,
            85 or 86 or 87 or 120 => Common.Properties.AtaIdentifyTooltips.EnabledCommands,
            88 => Common.Properties.AtaIdentifyTooltips.Word88,
            89 => Common.Properties.AtaIdentifyTooltips.Word89,
            90 => Common.Properties.AtaIdentifyTooltips.Word90,
            91 => Common.Properties.AtaIdentifyTooltips.Word91,
            92 => Common.Properties.AtaIdentifyTooltips.Word92,
            93 => Common.Properties.AtaIdentifyTooltips.Word93,
            100 => Common.Properties.AtaIdentifyTooltips.Words100_103,
            105 => Common.Properties.AtaIdentifyTooltips.Word105,
            106 => Common.Properties.AtaIdentifyTooltips.Word106,
            108 => Common.Properties.AtaIdentifyTooltips.Words108_111,
            117 => Common.Properties.AtaIdentifyTooltips.Words117_118,
            128 => Common.Properties.AtaIdentifyTooltips.Word128,
            129 => Common.Properties.AtaIdentifyTooltips.VendorSpecific,
            168 => Common.Properties.AtaIdentifyTooltips.Word168,
            169 => Common.Properties.AtaIdentifyTooltips.Word169,
            170 => Common.Properties.AtaIdentifyTooltips.Words170_173,
            176 => Common.Properties.AtaIdentifyTooltips.Words176_205,
            206 => Common.Properties.AtaIdentifyTooltips.Word206,
            209 => Common.Properties.AtaIdentifyTooltips.Word209,
            210 => Common.Properties.AtaIdentifyTooltips.Words210_211,
            212 => Common.Properties.AtaIdentifyTooltips.Words212_213,
            217 => Common.Properties.AtaIdentifyTooltips.Word217,
            220 => Common.Properties.AtaIdentifyTooltips.Word220,
            222 => Common.Properties.AtaIdentifyTooltips.Word222,
            223 => Common.Properties.AtaIdentifyTooltips.Word223,
            230 => Common.Properties.AtaIdentifyTooltips.Words230_233,
            234 => Common.Properties.AtaIdentifyTooltips.Word234,
            235 => Common.Properties.AtaIdentifyTooltips.Word235,
            255 => Common.Properties.AtaIdentifyTooltips.Word255,
            _ => null,
        };
    }

    /// <summary>
    /// Returns the tooltip for a bit field. The field's display name is tested first, and word and
    /// high are only used when no generic name matches. Because of that order, a field named
    /// "Reserved" gets the Reserved text even at a position that has its own entry. For example,
    /// ("Reserved", word 49, high 12) yields Reserved, not PacketDevicesOnly. The high argument is
    /// the highest bit number of the field, so a single bit passes its own number and a range such
    /// as bits 7:0 passes 7. The result is null when neither the name nor the position has an
    /// entry.
    /// </summary>
    public static string? ForBits(int word, int high, string name)
    {
        // String constant patterns compare with ordinary case-sensitive equality, so "reserved" or
        // "Vendor Specific" do not match and fall through to the position lookup. A null name
        // matches no constant and also reaches the discard arm, so ForBit is used. The "Word is
        // valid when 01b" label must match the caller's text exactly, character for character, to
        // get the ValidWord tooltip.
        return name switch
        {
            "Reserved" => Common.Properties.AtaIdentifyTooltips.Reserved,
            "Obsolete" => Common.Properties.AtaIdentifyTooltips.Obsolete,
            "Retired" => Common.Properties.AtaIdentifyTooltips.Retired,
            "Vendor specific" => Common.Properties.AtaIdentifyTooltips.VendorSpecific,
            "Word is valid when 01b" => Common.Properties.AtaIdentifyTooltips.ValidWord,
            _ => ForBit(word, high),
        };
    }

    /// <summary>
    /// Looks up a field by the exact pair of word index and highest bit; any other bit inside a
    /// range yields null. For example, bits 7:0 of word 47 sit at (47, 7), so (47, 3) returns null.
    /// In the same way, Word76_Bits7_4 is found only at (76, 7), and Word222_Bits11_0 only at (222,
    /// 11). Feature bits are shared between paired words. The supported and enabled pairs 82/85,
    /// 83/86, 84/87 and 119/120 return the same Feature_ text for the same bit, so one feature
    /// reads the same in both lists. Words 78 and 79 share all of their listed bits except bit 7,
    /// which has a separate entry for each word.
    /// </summary>
    private static string? ForBit(int word, int high)
    {
        // Arms are tried from top to bottom, but the constant patterns never overlap. For example,
        // (76 or 77 or 78 or 79, 0) claims bit 0 of all four words, and every later arm for those
        // words uses bit 1 or higher. Adding an arm that repeats a covered pair would make the
        // compiler report the arm as unreachable. Some pairs exist on only one side of a
        // supported/enabled pair. (86, 15), (84, 4) and (119, 8) have no partner entry, so (83,
        // 15), (87, 4) and (120, 8) return null. Within the paired words, bits without an arm,
        // such as (82, 2), (82, 11) or (83, 1), also return null. (49, 12) and (49, 15) both map
        // to PacketDevicesOnly.
        return (word, high) switch
        {
            (0, 2) => Common.Properties.AtaIdentifyTooltips.Word0_Bit2,
            (0, 15) => Common.Properties.AtaIdentifyTooltips.Word0_Bit15,

            (47, 7) => Common.Properties.AtaIdentifyTooltips.Word47_Bits7_0,
            (47, 15) => Common.Properties.AtaIdentifyTooltips.Word47_Bits15_8,

            (48, 0) => Common.Properties.AtaIdentifyTooltips.Word48_Bit0,

            (49, 8) => Common.Properties.AtaIdentifyTooltips.Word49_Bit8,
            (49, 9) => Common.Properties.AtaIdentifyTooltips.Word49_Bit9,
            (49, 10) => Common.Properties.AtaIdentifyTooltips.Word49_Bit10,
            (49, 11) => Common.Properties.AtaIdentifyTooltips.Word49_Bit11,
            (49, 12 or 15) => Common.Properties.AtaIdentifyTooltips.PacketDevicesOnly,
            (49, 13) => Common.Properties.AtaIdentifyTooltips.Word49_Bit13,

            (50, 0) => Common.Properties.AtaIdentifyTooltips.Word50_Bit0,

            (53, 1) => Common.Properties.AtaIdentifyTooltips.Word53_Bit1,
            (53, 2) => Common.Properties.AtaIdentifyTooltips.Word53_Bit2,
            (53, 15) => Common.Properties.AtaIdentifyTooltips.Word53_Bits15_8,

            (59, 7) => Common.Properties.AtaIdentifyTooltips.Word59_Bits7_0,
            (59, 8) => Common.Properties.AtaIdentifyTooltips.Word59_Bit8,
            (59, 10) => Common.Properties.AtaIdentifyTooltips.Word59_Bit10,
            (59, 11) => Common.Properties.AtaIdentifyTooltips.Word59_Bit11,
            (59, 12) => Common.Properties.AtaIdentifyTooltips.Word59_Bit12,
            (59, 13) => Common.Properties.AtaIdentifyTooltips.Word59_Bit13,
            (59, 14) => Common.Properties.AtaIdentifyTooltips.Word59_Bit14,
            (59, 15) => Common.Properties.AtaIdentifyTooltips.Word59_Bit15,

            (63, 0) => Common.Properties.AtaIdentifyTooltips.Word63_Bit0,
            (63, 1) => Common.Properties.AtaIdentifyTooltips.Word63_Bit1,
            (63, 2) => Common.Properties.AtaIdentifyTooltips.Word63_Bit2,
            (63, 8) => Common.Properties.AtaIdentifyTooltips.Word63_Bit8,
            (63, 9) => Common.Properties.AtaIdentifyTooltips.Word63_Bit9,
            (63, 10) => Common.Properties.AtaIdentifyTooltips.Word63_Bit10,

            (64, 0) => Common.Properties.AtaIdentifyTooltips.Word64_Bit0,
            (64, 1) => Common.Properties.AtaIdentifyTooltips.Word64_Bit1,

            (69, 1) => Common.Properties.AtaIdentifyTooltips.Word69_Bits1_0,
            (69, 2) => Common.Properties.AtaIdentifyTooltips.Word69_Bit2,
            (69, 3) => Common.Properties.AtaIdentifyTooltips.Word69_Bit3,
            (69, 4) => Common.Properties.AtaIdentifyTooltips.Word69_Bit4,
            (69, 5) => Common.Properties.AtaIdentifyTooltips.Word69_Bit5,
            (69, 6) => Common.Properties.AtaIdentifyTooltips.Word69_Bit6,
            (69, 7) => Common.Properties.AtaIdentifyTooltips.Word69_Bit7,
            (69, 8) => Common.Properties.AtaIdentifyTooltips.Word69_Bit8,
            (69, 10) => Common.Properties.AtaIdentifyTooltips.Word69_Bit10,
            (69, 11) => Common.Properties.AtaIdentifyTooltips.Word69_Bit11,
            (69, 13) => Common.Properties.AtaIdentifyTooltips.Word69_Bit13,
            (69, 14) => Common.Properties.AtaIdentifyTooltips.Word69_Bit14,
            (69, 15) => Common.Properties.AtaIdentifyTooltips.Word69_Bit15,

            (75, 4) => Common.Properties.AtaIdentifyTooltips.Word75_Bits4_0,

            (76 or 77 or 78 or 79, 0) => Common.Properties.AtaIdentifyTooltips.AlwaysZero,
            (76, 1) => Common.Properties.AtaIdentifyTooltips.Word76_Bit1,
            (76, 2) => Common.Properties.AtaIdentifyTooltips.Word76_Bit2,
            (76, 3) => Common.Properties.AtaIdentifyTooltips.Word76_Bit3,
            (76, 7) => Common.Properties.AtaIdentifyTooltips.Word76_Bits7_4,
            (76, 8) => Common.Properties.AtaIdentifyTooltips.Word76_Bit8,
            (76, 9) => Common.Properties.AtaIdentifyTooltips.Word76_Bit9,
            (76, 10) => Common.Properties.AtaIdentifyTooltips.Word76_Bit10,
            (76, 11) => Common.Properties.AtaIdentifyTooltips.Word76_Bit11,
            (76, 12) => Common.Properties.AtaIdentifyTooltips.Word76_Bit12,
            (76, 13) => Common.Properties.AtaIdentifyTooltips.Word76_Bit13,
            (76, 14) => Common.Properties.AtaIdentifyTooltips.Word76_Bit14,
            (76, 15) => Common.Properties.AtaIdentifyTooltips.Word76_Bit15,

            (77, 3) => Common.Properties.AtaIdentifyTooltips.Word77_Bits3_1,
            (77, 4) => Common.Properties.AtaIdentifyTooltips.Word77_Bit4,
            (77, 5) => Common.Properties.AtaIdentifyTooltips.Word77_Bit5,
            (77, 6) => Common.Properties.AtaIdentifyTooltips.Word77_Bit6,

            (78 or 79, 1) => Common.Properties.AtaIdentifyTooltips.Feature_NonZeroOffsets,
            (78 or 79, 2) => Common.Properties.AtaIdentifyTooltips.Feature_DmaAutoActivation,
            (78 or 79, 3) => Common.Properties.AtaIdentifyTooltips.Feature_Dipm,
            (78 or 79, 4) => Common.Properties.AtaIdentifyTooltips.Feature_InOrderDelivery,
            (78 or 79, 5) => Common.Properties.AtaIdentifyTooltips.Feature_HardwareFeatureControl,
            (78 or 79, 6) => Common.Properties.AtaIdentifyTooltips.Feature_SettingsPreservation,
            (78, 7) => Common.Properties.AtaIdentifyTooltips.Word78_Bit7,
            (79, 7) => Common.Properties.AtaIdentifyTooltips.Word79_Bit7,
            (78 or 79, 8) => Common.Properties.AtaIdentifyTooltips.Feature_DeviceSleep,
            (78 or 79, 9) => Common.Properties.AtaIdentifyTooltips.Feature_HybridInformation,

            (80, 5) => Common.Properties.AtaIdentifyTooltips.Word80_Bit5,
            (80, 6) => Common.Properties.AtaIdentifyTooltips.Word80_Bit6,
            (80, 7) => Common.Properties.AtaIdentifyTooltips.Word80_Bit7,
            (80, 8) => Common.Properties.AtaIdentifyTooltips.Word80_Bit8,
            (80, 9) => Common.Properties.AtaIdentifyTooltips.Word80_Bit9,
            (80, 10) => Common.Properties.AtaIdentifyTooltips.Word80_Bit10,
            (80, 11) => Common.Properties.AtaIdentifyTooltips.Word80_Bit11,
            (80, 12) => Common.Properties.AtaIdentifyTooltips.Word80_Bit12,

            (82 or 85, 0) => Common.Properties.AtaIdentifyTooltips.Feature_Smart,
            (82 or 85, 1) => Common.Properties.AtaIdentifyTooltips.Feature_Security,
            (82 or 85, 3) => Common.Properties.AtaIdentifyTooltips.Feature_PowerManagement,
            (82 or 85, 4) => Common.Properties.AtaIdentifyTooltips.Feature_PacketFeatureSet,
            (82 or 85, 5) => Common.Properties.AtaIdentifyTooltips.Feature_WriteCache,
            (82 or 85, 6) => Common.Properties.AtaIdentifyTooltips.Feature_ReadLookAhead,
            (82 or 85, 7) => Common.Properties.AtaIdentifyTooltips.Feature_ReleaseInterrupt,
            (82 or 85, 8) => Common.Properties.AtaIdentifyTooltips.Feature_ServiceInterrupt,
            (82 or 85, 9) => Common.Properties.AtaIdentifyTooltips.Feature_DeviceReset,
            (82 or 85, 10) => Common.Properties.AtaIdentifyTooltips.Feature_Hpa,
            (82 or 85, 12) => Common.Properties.AtaIdentifyTooltips.Feature_WriteBuffer,
            (82 or 85, 13) => Common.Properties.AtaIdentifyTooltips.Feature_ReadBuffer,
            (82 or 85, 14) => Common.Properties.AtaIdentifyTooltips.Feature_Nop,

            (83 or 86, 0) => Common.Properties.AtaIdentifyTooltips.Feature_DownloadMicrocode,
            (83 or 86, 2) => Common.Properties.AtaIdentifyTooltips.Feature_Cfa,
            (83 or 86, 3) => Common.Properties.AtaIdentifyTooltips.Feature_Apm,
            (83 or 86, 5) => Common.Properties.AtaIdentifyTooltips.Feature_Puis,
            (83 or 86, 6) => Common.Properties.AtaIdentifyTooltips.Feature_SpinUpCommand,
            (83 or 86, 8) => Common.Properties.AtaIdentifyTooltips.Feature_SetMaxSecurity,
            (83 or 86, 9) => Common.Properties.AtaIdentifyTooltips.Feature_Aam,
            (83 or 86, 10) => Common.Properties.AtaIdentifyTooltips.Feature_Lba48,
            (83 or 86, 11) => Common.Properties.AtaIdentifyTooltips.Feature_Dco,
            (83 or 86, 12) => Common.Properties.AtaIdentifyTooltips.Feature_FlushCache,
            (83 or 86, 13) => Common.Properties.AtaIdentifyTooltips.Feature_FlushCacheExt,
            (86, 15) => Common.Properties.AtaIdentifyTooltips.Word86_Bit15,

            (84 or 87, 0) => Common.Properties.AtaIdentifyTooltips.Feature_SmartErrorLog,
            (84 or 87, 1) => Common.Properties.AtaIdentifyTooltips.Feature_SmartSelfTest,
            (84, 2) => Common.Properties.AtaIdentifyTooltips.Word84_Bit2,
            (87, 2) => Common.Properties.AtaIdentifyTooltips.Word87_Bit2,
            (84, 4) => Common.Properties.AtaIdentifyTooltips.Word84_Bit4,
            (84 or 87, 5) => Common.Properties.AtaIdentifyTooltips.Feature_Gpl,
            (84 or 87, 6) => Common.Properties.AtaIdentifyTooltips.Feature_Fua,
            (84 or 87, 8) => Common.Properties.AtaIdentifyTooltips.Feature_Wwn,
            (84 or 87, 13) => Common.Properties.AtaIdentifyTooltips.Feature_Unload,

            (88, 0) => Common.Properties.AtaIdentifyTooltips.Word88_Bit0,
            (88, 1) => Common.Properties.AtaIdentifyTooltips.Word88_Bit1,
            (88, 2) => Common.Properties.AtaIdentifyTooltips.Word88_Bit2,
            (88, 3) => Common.Properties.AtaIdentifyTooltips.Word88_Bit3,
            (88, 4) => Common.Properties.AtaIdentifyTooltips.Word88_Bit4,
            (88, 5) => Common.Properties.AtaIdentifyTooltips.Word88_Bit5,
            (88, 6) => Common.Properties.AtaIdentifyTooltips.Word88_Bit6,
            (88, 8) => Common.Properties.AtaIdentifyTooltips.Word88_Bit8,
            (88, 9) => Common.Properties.AtaIdentifyTooltips.Word88_Bit9,
            (88, 10) => Common.Properties.AtaIdentifyTooltips.Word88_Bit10,
            (88, 11) => Common.Properties.AtaIdentifyTooltips.Word88_Bit11,
            (88, 12) => Common.Properties.AtaIdentifyTooltips.Word88_Bit12,
            (88, 13) => Common.Properties.AtaIdentifyTooltips.Word88_Bit13,
            (88, 14) => Common.Properties.AtaIdentifyTooltips.Word88_Bit14,

            (91, 7) => Common.Properties.AtaIdentifyTooltips.Word91_Bits7_0,

            (106, 3) => Common.Properties.AtaIdentifyTooltips.Word106_Bits3_0,
            (106, 12) => Common.Properties.AtaIdentifyTooltips.Word106_Bit12,
            (106, 13) => Common.Properties.AtaIdentifyTooltips.Word106_Bit13,

            (119 or 120, 1) => Common.Properties.AtaIdentifyTooltips.Feature_WriteReadVerify,
            (119 or 120, 2) => Common.Properties.AtaIdentifyTooltips.Feature_WriteUncorrectable,
            (119 or 120, 3) => Common.Properties.AtaIdentifyTooltips.Feature_LogDma,
            (119 or 120, 4) => Common.Properties.AtaIdentifyTooltips.Feature_MicrocodeOffsets,
            (119 or 120, 5) => Common.Properties.AtaIdentifyTooltips.Feature_FreeFall,
            (119 or 120, 6) => Common.Properties.AtaIdentifyTooltips.Feature_SenseData,
            (119 or 120, 7) => Common.Properties.AtaIdentifyTooltips.Feature_Epc,
            (119, 8) => Common.Properties.AtaIdentifyTooltips.Word119_Bit8,
            (119 or 120, 9) => Common.Properties.AtaIdentifyTooltips.Feature_Dsn,

            (128, 0) => Common.Properties.AtaIdentifyTooltips.Word128_Bit0,
            (128, 1) => Common.Properties.AtaIdentifyTooltips.Word128_Bit1,
            (128, 2) => Common.Properties.AtaIdentifyTooltips.Word128_Bit2,
            (128, 3) => Common.Properties.AtaIdentifyTooltips.Word128_Bit3,
            (128, 4) => Common.Properties.AtaIdentifyTooltips.Word128_Bit4,
            (128, 5) => Common.Properties.AtaIdentifyTooltips.Word128_Bit5,
            (128, 8) => Common.Properties.AtaIdentifyTooltips.Word128_Bit8,

            (168, 3) => Common.Properties.AtaIdentifyTooltips.Word168_Bits3_0,

            (169, 0) => Common.Properties.AtaIdentifyTooltips.Word169_Bit0,

            (206, 0) => Common.Properties.AtaIdentifyTooltips.Word206_Bit0,
            (206, 2) => Common.Properties.AtaIdentifyTooltips.Word206_Bit2,
            (206, 3) => Common.Properties.AtaIdentifyTooltips.Word206_Bit3,
            (206, 4) => Common.Properties.AtaIdentifyTooltips.Word206_Bit4,
            (206, 5) => Common.Properties.AtaIdentifyTooltips.Word206_Bit5,

            (209, 13) => Common.Properties.AtaIdentifyTooltips.Word209_Bits13_0,

            (220, 7) => Common.Properties.AtaIdentifyTooltips.Word220_Bits7_0,

            (222, 11) => Common.Properties.AtaIdentifyTooltips.Word222_Bits11_0,
            (222, 15) => Common.Properties.AtaIdentifyTooltips.Word222_Bits15_12,

            (255, 7) => Common.Properties.AtaIdentifyTooltips.Word255_Bits7_0,
            (255, 15) => Common.Properties.AtaIdentifyTooltips.Word255_Bits15_8,

            _ => null,
        };
    }
}
