/*
 * Wraps a drive comparison for display. The constructor builds the changed and unchanged row lists
 * (farm rows grouped last) and the identity change strings once. Titles, dates, the verdict line
 * and the no-data text are computed each time they are read. Two observable flags hold the UI
 * state: whether the unchanged list is expanded and whether the current snapshot has been saved.
 * SaveCurrent passes Current to the supplied callback and then sets the saved flag, which
 * refreshes CanSaveCurrent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Comparison;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.BL.DriveDetails;

namespace SelmeZa.UI.Views.DriveHistory;

public partial class DriveComparisonViewModel : ObservableObject
{
    private readonly DriveComparison __Comparison;
    private readonly Action<DriveSnapshotEntity>? __SaveCurrent;

    public DriveComparisonViewModel(DriveComparison comparison, DriveSnapshotEntity? current = null,
                                    Action<DriveSnapshotEntity>? saveCurrent = null)
    {
        __Comparison = comparison;
        Current = current;
        __SaveCurrent = saveCurrent;
        ChangedRows = ComparisonRowView.ToGroups(comparison.ChangedRows);
        UnchangedRows = ComparisonRowView.ToGroups(comparison.UnchangedRows);
        IdentityChanges = comparison.IdentityChanges
            .Select(it => $"{it.Field}: {it.A} → {it.B}")
            .ToList();
    }

    /// <summary>Последний входной снимок (не сохранённый), если он один из сравниваемых.</summary>
    public DriveSnapshotEntity? Current { get; }
    public string TitleA => GetTitle(__Comparison.A);
    public string TitleB => GetTitle(__Comparison.B);
    public string DateA => DriveHistoryFormatter.FormatDate(__Comparison.A.ReadAtUtc);
    public string DateB => DriveHistoryFormatter.FormatDate(__Comparison.B.ReadAtUtc);
    public string? DriveTitle => __Comparison.B.Identity?.Model ?? __Comparison.A.Identity?.Model;
    /// <summary>
    /// Names are shown only when the two titles differ, so two snapshots with the same name show
    /// only their dates.
    /// </summary>
    public bool ShowsNames => TitleA != TitleB;
    /// <summary>
    /// Compares formatted text, not timestamps, so two reads that format to the same string get the
    /// "little changed" wording.
    /// </summary>
    public bool IsSameMinute => DateA == DateB;
    public string ElapsedText => string.Format(
        IsSameMinute ? StringConstants.DriveCompare_ApartLittleChanged : StringConstants.DriveCompare_Apart,
        DriveHistoryFormatter.FormatElapsed(__Comparison.Elapsed));
    public bool ShowsChangeColumn =>
        ChangedRows.Concat(UnchangedRows).Any(it => !string.IsNullOrEmpty(it.Change));

    /// <summary>
    /// Both verdicts must have values, which makes the null-forgiving access in VerdictChangeText
    /// hold.
    /// </summary>
    public bool HasVerdictChange => __Comparison.IsVerdictChanged &&
                                    __Comparison.VerdictA.HasValue && __Comparison.VerdictB.HasValue;
    public string VerdictChangeText => HasVerdictChange
        ? string.Format(StringConstants.DriveCompare_HealthChange,
            DeviceDetailsFormatter.FormatHealthVerdict(__Comparison.VerdictA!.Value),
            DeviceDetailsFormatter.FormatHealthVerdict(__Comparison.VerdictB!.Value))
        : string.Empty;

    public IReadOnlyList<string> IdentityChanges { get; }
    public bool HasIdentityChanges => IdentityChanges.Count > 0;
    public IReadOnlyList<ComparisonRowView> ChangedRows { get; }
    public IReadOnlyList<ComparisonRowView> UnchangedRows { get; }
    public bool HasUnchangedRows => UnchangedRows.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UnchangedTitle))]
    private bool __IsUnchangedExpanded;

    public string UnchangedTitle => string.Format(StringConstants.DriveCompare_Unchanged, UnchangedRows.Count);

    /// <summary>
    /// The no-changes message is hidden while a read failure is reported, so at most one of the two
    /// messages shows.
    /// </summary>
    public bool HasNoChanges => ChangedRows.Count == 0 && string.IsNullOrEmpty(NoDataText);
    public string NoDataText
    {
        get
        {
            // Checks A before B and returns the first snapshot that has a failure. For USB
            // storage, BridgeWithoutSmart and SmartNotSupported are ignored. For example, a USB
            // drive where A has no failure and B has SmartNotSupported gives empty text.
            var problem = new[] { __Comparison.A, __Comparison.B }.FirstOrDefault(
                it => it.Failure != DriveReadFailure.None && (!__Comparison.IsUsbStorage ||
                    it.Failure is not (DriveReadFailure.BridgeWithoutSmart or DriveReadFailure.SmartNotSupported)));
            return problem is null
                ? string.Empty
                : string.Format(StringConstants.DriveCompare_NoData, DriveHistoryFormatter.FormatFailure(problem));
        }
    }

    public bool HasNoData => !string.IsNullOrEmpty(NoDataText);

    /// <summary>Кнопка "Сохранить" доступна, пока последний снимок не сохранён.</summary>
    public bool CanSaveCurrent => Current != null && __SaveCurrent != null && !IsCurrentSaved;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSaveCurrent))]
    private bool __IsCurrentSaved;

    [RelayCommand]
    private void ToggleUnchanged() => IsUnchangedExpanded = !IsUnchangedExpanded;

    [RelayCommand]
    private void SaveCurrent()
    {
        // Repeats the button rule so a direct command call cannot invoke a missing callback or
        // save the same snapshot twice.
        if (!CanSaveCurrent) return;
        __SaveCurrent!(Current!);
        IsCurrentSaved = true;
    }

    /// <summary>
    /// Matches by object reference, so only the exact Current instance gets the current label, and
    /// only until it is saved.
    /// </summary>
    private string GetTitle(DriveSnapshotEntity snapshot) =>
        ReferenceEquals(snapshot, Current) && !IsCurrentSaved
            ? StringConstants.DriveCompare_Current
            : DriveHistoryFormatter.GetName(snapshot);
}
