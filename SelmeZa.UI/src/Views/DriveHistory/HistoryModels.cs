/*
 * Turns stored drive snapshots into rows and day groups for a history list. Build sorts snapshots
 * newest first and pairs each with the next older one, so a row can show the usage change between
 * them. Each row view model gets its display text from DriveHistoryFormatter and passes its
 * commands to Owner, which must be set after construction or the commands do nothing.
 * SnapshotDetails lays a snapshot's stored health data over a DeviceDetails record.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using SelmeZa.BL.DriveDetails;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.Infrastructure.Services.Devices.Details;

namespace SelmeZa.UI.Views.DriveHistory;

public sealed record HistoryDayGroup(string Title, IReadOnlyList<HistorySnapshotRowViewModel> Rows);

public static class HistoryListBuilder
{
    public static IReadOnlyList<HistorySnapshotRowViewModel> Build(IEnumerable<DriveSnapshotEntity> snapshots)
    {
        // The list is materialized so rows can be indexed, and the descending order makes
        // ordered[index + 1] the next older snapshot. For snapshots at 10:00, 9:00 and 8:00, the
        // 10:00 row gets 9:00 as its previous snapshot, and the 8:00 row gets null.
        var ordered = snapshots.OrderByDescending(it => it.CreatedAtUtc).ToList();
        return ordered.Select((it, index) =>
            new HistorySnapshotRowViewModel(it, index + 1 < ordered.Count ? ordered[index + 1] : null)).ToList();
    }

    /// <summary>
    /// GroupBy keeps the order in which each key first appears, so rows from Build produce day
    /// groups newest first. The key is the local date, not the UTC date.
    /// </summary>
    public static IReadOnlyList<HistoryDayGroup> GroupByDay(IEnumerable<HistorySnapshotRowViewModel> rows, DateTime localToday) =>
        rows.GroupBy(it => it.Snapshot.CreatedAtUtc.ToLocalTime().Date)
            .Select(day => new HistoryDayGroup(DriveHistoryFormatter.FormatDay(day.Key, localToday), day.ToList()))
            .ToList();
}

public partial class HistorySnapshotRowViewModel(DriveSnapshotEntity snapshot,
    DriveSnapshotEntity? previous = null) : ObservableObject
{
    public DriveSnapshotEntity Snapshot { get; } = snapshot;
    private readonly DriveSnapshotEntity? __Previous = previous;
    /// <summary>Usage delta vs. the previous snapshot, computed once per row.</summary>
    private string? __UsageText;

    /// <summary>
    /// Changing Mark also raises change notifications for IsMarked and IsMarkedB, so bindings to
    /// those computed properties refresh.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsMarked), nameof(IsMarkedB))]
    private string? __Mark;

    public bool IsMarked => Mark != null;

    public bool IsMarkedB => Mark == "B";

    public string Name => DriveHistoryFormatter.GetName(Snapshot);

    public string DefaultName => DriveHistoryFormatter.GetDefaultName(Snapshot);

    /// <summary>Non-null only while editing this row; backs the inline editor template selection.</summary>
    public HistorySnapshotRowViewModel? Editor => IsEditing ? this : null;

    /// <summary>
    /// Raising Editor with IsEditing switches the row between its normal template and its inline
    /// editor.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Editor))]
    private bool __IsEditing;

    [ObservableProperty] private string __EditName = string.Empty;

    public string ShortName => DriveHistoryFormatter.GetShortName(Snapshot);

    public string NameDetail => DriveHistoryFormatter.GetNameDetail(Snapshot);

    public string Badge => DriveHistoryFormatter.GetBadge(Snapshot);

    public bool HasTask => DriveHistoryFormatter.HasTask(Snapshot);

    public ProcessStatus BadgeStatus => HasTask
        ? ProcessStatus.Running
        : ProcessStatus.Success;

    public string TimeText => DriveHistoryFormatter.FormatTime(Snapshot.CreatedAtUtc);

    public bool WasReadLater => DriveHistoryFormatter.WasReadLater(Snapshot);

    public string ReadLaterText => string.Format(StringConstants.DriveHistory_ReadLater,
        DriveHistoryFormatter.FormatDate(Snapshot.ReadAtUtc));

    /// <summary>
    /// Snapshot and previous never change, so the formatted delta is computed on first read and
    /// cached. If FormatUsage returns null, it is recomputed on every read.
    /// </summary>
    public string UsageText => __UsageText ??= DriveHistoryFormatter.FormatUsage(
        __Previous, Snapshot);

    /// <summary>Set by DriveHistoryViewModel after construction; routes commands back to the list.</summary>
    public DriveHistoryViewModel? Owner { get; set; }

    /// <summary>
    /// Each command forwards to the owner's matching command with this row as the parameter. If
    /// Owner is null, the command does nothing.
    /// </summary>
    [RelayCommand]
    private void ToggleMark() => Owner?.ToggleMarkCommand.Execute(this);

    [RelayCommand]
    private void Open() => Owner?.OpenCommand.Execute(this);

    [RelayCommand]
    private void Rename()
    {
        // Defer until after the current (context-menu) input pass: focusing the TextBox
        // while the pointer event is still being handled can lose it to the root.
        Avalonia.Threading.Dispatcher.UIThread.Post(
            () => Owner?.BeginRename(this), Avalonia.Threading.DispatcherPriority.Background);
    }

    public void CommitRename() => Owner?.CommitRename(this);

    /// <summary>
    /// Only leaves edit mode; EditName keeps whatever text was typed.
    /// </summary>
    public void CancelRename() => IsEditing = false;

    /// <summary>
    /// With no owner, a completed task is returned, so awaiting callers still get a valid task.
    /// </summary>
    [RelayCommand]
    private Task Delete() => Owner?.DeleteCommand.ExecuteAsync(this) ?? Task.CompletedTask;

    [RelayCommand]
    private Task CompareWithCurrent() => Owner?.CompareWithCurrentCommand.ExecuteAsync(this) ?? Task.CompletedTask;
}

public static class SnapshotDetails
{
    /// <summary>
    /// A null current is replaced by an Unavailable record. IsNvmeDevice stays true if the live
    /// details already set it, and otherwise becomes true only when the snapshot holds NVMe health.
    /// Health and the snapshot-backed fields are always overwritten, even with null, and AtaLogs is
    /// always cleared.
    /// </summary>
    public static DeviceDetails Apply(DriveSnapshotEntity snapshot, DeviceDetails? current)
    {
        var healthInfo = snapshot.NvmeHealth?.ToHealthInfo();
        var details = current ?? DeviceDetails.Unavailable(LimitationReason.None);
        return details with
        {
            IsNvmeDevice = details.IsNvmeDevice || healthInfo != null,
            Health = healthInfo,
            NvmeSmartAttributes = NvmeSmartAttributeCatalog.Build(healthInfo),
            SmartAttributes = snapshot.AtaAttributes.Select(it => it.ToAttributeInfo()).ToList(),
            AtaPowerOnHours = snapshot.AtaPowerOnHours,
            AtaHostWrittenBytes = snapshot.AtaHostWrittenBytes,
            AtaHostReadBytes = snapshot.AtaHostReadBytes,
            AtaLogs = null,
            SeagateFarm = snapshot.SeagateFarm?.ToCheck()
        };
    }
}
