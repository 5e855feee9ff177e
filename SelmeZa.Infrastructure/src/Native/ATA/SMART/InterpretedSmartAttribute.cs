/*
 * One named SMART attribute; IsWarning needs a nonzero threshold, so normalized 36 at threshold 36
 * warns.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART;

public sealed record InterpretedSmartAttribute(
    byte Id,
    string Name,
    long Normalized,
    long Worst,
    long Threshold,
    long RawValue,
    string FormattedRawValue
)
{
    public bool IsWarning => Threshold > 0 && Normalized <= Threshold;
};
