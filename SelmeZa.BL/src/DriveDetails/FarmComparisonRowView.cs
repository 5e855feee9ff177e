namespace SelmeZa.BL.DriveDetails;

/// <summary>
/// One row of the disk details page's "Seagate FARM" check table: the Identify value next to the value
/// the drive's Feature Area Log reports, plus the per-row verdict and an explanatory hover tooltip.
/// Display strings (including the match/mismatch/not-reported verdict text) are already localized.
/// </summary>
public sealed record FarmComparisonRowView(
    string Name,
    string IdentifyValue,
    string FarmValue,
    string Result,
    bool? IsMatch,
    bool IsIdentifyMasked = false,
    bool IsFarmMasked = false,
    string? Tooltip = null
)
{
    /// <summary>True when the check found that the two values differ.</summary>
    public bool IsMismatch => IsMatch is false;

    /// <summary>The explanatory tooltip for the verdict — why this row is a match or a mismatch; null when not known.</summary>
    public string? ResultTooltip => IsMatch switch
    {
        true => Common.Properties.StringConstants.SeagateFarm_MatchTooltip,
        false => Common.Properties.StringConstants.SeagateFarm_MismatchTooltip,
        _ => null,
    };
}
