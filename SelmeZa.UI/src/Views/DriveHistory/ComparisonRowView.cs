using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Comparison;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Views.DriveHistory;

/// <summary>
/// Строка сравнения для UI (по аналогии с ParameterView): разница уже
/// отформатирована в текст и знак, плюс признаки для подсветки фоном и
/// группировки.
/// </summary>
public sealed record ComparisonRowView(string Name, string A, string B, string Change,
                                       ChangeTone Tone, string? ChangeTip = null, bool IsFarm = false)
{
    /// <summary>
    /// Первая строка группы фермы.
    /// IsGroupStart вне ctor — он выставляется при более поздней группировке, с with-записью в init.
    /// </summary>
    public bool IsGroupStart { get; init; }
    /// <summary>
    /// Each flag follows Tone, so a row is never both bad and good.
    /// </summary>
    public bool IsBad => Tone == ChangeTone.Bad;
    public bool IsAttention => Tone == ChangeTone.Attention;
    public bool IsGood => Tone == ChangeTone.Good;
    public bool IsHighlighted => Tone != ChangeTone.Neutral;

    /// <summary>
    /// The rolled-back tip is set only for RolledBack changes; every other row has no tip.
    /// </summary>
    public static ComparisonRowView From(ComparisonRow row) => new(
        DriveComparisonFormatter.FormatName(row),
        DriveComparisonFormatter.FormatValue(row, row.A, row.TextA),
        DriveComparisonFormatter.FormatValue(row, row.B, row.TextB),
        DriveComparisonFormatter.FormatTableChange(row),
        row.Tone,
        row.Change == ComparisonChange.RolledBack ? StringConstants.DriveCompare_RolledBackTip : null,
        IsFarm: DriveComparisonFormatter.IsFarm(row.Field));

    /// <summary>
    /// Строки фермы ставятся в конец отдельной группой; первая из них помечается
    /// как начало группы.
    /// </summary>
    public static IReadOnlyList<ComparisonRowView> ToGroups(IEnumerable<ComparisonRow> rows)
    {
        // OrderBy is a stable sort, so non-farm rows keep their incoming order and farm rows move
        // to the end with their own order intact.
        var list = rows.Select(From).OrderBy(it => it.IsFarm).ToList();
        // A negative index means there are no farm rows, so no row gets the group-start mark.
        int farm = list.FindIndex(it => it.IsFarm);
        if (farm >= 0)
            list[farm] = list[farm] with { IsGroupStart = true };
        return list;
    }
}
