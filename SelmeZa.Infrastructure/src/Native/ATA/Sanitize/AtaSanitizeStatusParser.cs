using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.SCSI;

namespace SelmeZa.Infrastructure.Native.ATA.Sanitize;

/// <summary>
/// Reads sanitize status responses from the task file registers a return
/// response carries.
/// </summary>
public static class AtaSanitizeStatusParser
{
    private const int COMPLETED_BIT = 7;          // sector count 7 of the return response
    private const int IN_PROGRESS_BIT = 6;        // sector count 6
    private const int FROZEN_BIT = 5;             // sector count 5
    private const int ANTI_FREEZE_LOCK_BIT = 4;   // sector count 4

    // The in-progress bit as a byte value
    private const byte IN_PROGRESS_FLAG = 0x40;

    // Sanitize Progress counts in 65536ths of the work
    private const int PROGRESS_SCALE = 65536;
    /// <summary>
    /// All ones in the progress field means the drive reports no progress, so RestoreFlags leaves
    /// such a response as it is.
    /// </summary>
    private const int NO_PROGRESS_INDICATOR = 0xFFFF;
    private const int PERCENT = 100;

    // Abort reason codes in the low LBA register
    private const byte REASON_FAILED = 0x00;
    private const byte REASON_PHYSICAL_SECTORS_REMAIN = 0x01;
    private const byte REASON_UNSUPPORTED_FEATURE = 0x02;
    private const byte REASON_FROZEN = 0x03;
    private const byte REASON_ANTI_FREEZE_LOCK = 0x04;

    /// <summary>
    /// The registers a return response carries, with the in-progress flag restored
    /// when the count arrives zeroed and a progress indicator is present.
    /// </summary>
    public static AtaReturnRegisters RestoreFlags(in AtaReturnRegisters registers)
    {
        // Only a plain response whose flag byte came back zero, but which still carries a real
        // progress indicator, is treated as in progress.
        if (registers is { Extended: false, SectorCountExt: 0 } && IndicatorOf(in registers) != NO_PROGRESS_INDICATOR)
        {
            // Only the in-progress flag is reconstructed
            // Only bit 6 is set, so the completed and freeze bits stay clear and Parse reports
            // InProgress with the indicator's percent.
            return registers with { SectorCountExt = IN_PROGRESS_FLAG };
        }

        return registers;
    }

    // The flags with the freeze bits cleared
    private static int WithoutFreezeFlags(byte flags)
        => flags & ~(NativeHelper.Bit(FROZEN_BIT) | NativeHelper.Bit(ANTI_FREEZE_LOCK_BIT));

    /// <summary>
    /// Reads the abort the drive returned for an attempt to start the sanitize.
    /// Unknown when the registers carry no abort or the reason is not a failure.
    /// </summary>
    public static SanitizeStatus ParseRefusal(in AtaReturnRegisters registers)
    {
        if (!registers.Aborted)
            return SanitizeStatus.Unknown;

        // Only reasons 0x00 and 0x01 map to Failed; frozen, unsupported and anti freeze lock
        // reasons stay Unknown here and are told apart by DescribeRefusal and StartResultOf.
        return registers.LbaLow switch
        {
            REASON_FAILED or REASON_PHYSICAL_SECTORS_REMAIN => new SanitizeStatus(SanitizeState.Failed, 0, null),
            _ => SanitizeStatus.Unknown,
        };
    }

    /// <summary>
    /// The refusal read back from a return response, in words a person reads.
    /// </summary>
    public static string DescribeRefusal(in AtaReturnRegisters registers)
    {
        if (!registers.Aborted)
            return registers.Describe();

        var reason = registers.LbaLow switch
        {
            REASON_FAILED => "the sanitize failed",
            REASON_PHYSICAL_SECTORS_REMAIN => "the sanitize failed and physical sectors still hold data",
            REASON_UNSUPPORTED_FEATURE => "the drive does not support this sanitize action",
            REASON_FROZEN => "sanitize is frozen on the drive",
            REASON_ANTI_FREEZE_LOCK => "a freeze lock was refused because anti freeze lock is set",
            _ => $"the drive gave reason 0x{registers.LbaLow:X2}",
        };
        return $"{reason}, status 0x{registers.Status:X2}, error 0x{registers.Error:X2}";
    }

    /// <summary>
    /// The outcome of a command that starts a sanitize.
    /// </summary>
    public static SanitizeResult StartResultOf(in AtaReturnRegisters registers)
        => registers.Aborted
            ? registers.LbaLow == REASON_FROZEN
                ? SanitizeResult.Frozen
                : SanitizeResult.Failed
            : SanitizeResult.Success;

    /// <summary>
    /// The order of checks sets precedence: completed wins over in progress, which wins over the
    /// remaining flag bits.
    /// </summary>
    public static SanitizeStatus Parse(in AtaReturnRegisters registers)
    {
        byte flags = registers.SectorCountExt; // sanitize flags, in the device response
        var percent = PercentOf(in registers);

        // Completed reports 100 whatever the progress indicator holds.
        if (NativeHelper.CheckBit(flags, COMPLETED_BIT))
            return new SanitizeStatus(SanitizeState.Success, 100, null);

        if (NativeHelper.CheckBit(flags, IN_PROGRESS_BIT))
            return new SanitizeStatus(SanitizeState.InProgress, percent, null);

        if (WithoutFreezeFlags(flags) != 0)
            return new SanitizeStatus(SanitizeState.Failed, percent, null);

        return new SanitizeStatus(SanitizeState.NeverSanitized, 0, null);
    }

    /// <summary>
    /// For example, an indicator of 0x8000 (32768) gives 32768 * 100 / 65536 = 50.0, and 0xFFFF
    /// gives just under 100.
    /// </summary>
    private static double PercentOf(in AtaReturnRegisters registers)
        => IndicatorOf(in registers) * 100.0 / PROGRESS_SCALE;

    /// <summary>
    /// LBA mid is the high byte: mid 0x80 with low 0x00 gives 0x8000.
    /// </summary>
    private static int IndicatorOf(in AtaReturnRegisters registers)
        => registers.LbaMid << 8 | registers.LbaLow;
}
