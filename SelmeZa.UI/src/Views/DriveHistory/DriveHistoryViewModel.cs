using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Snapshots;
using SelmeZa.Common.Models;
using SelmeZa.Common.Properties;

using Microsoft.Extensions.Logging;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.DB.Snapshots;

using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.Domain.Services;
using SelmeZa.UI.Services;

namespace SelmeZa.UI.Views.DriveHistory;

/// <summary>
/// Collapsible overview of the drive snapshots inside the drive details.
/// </summary>
public partial class DriveHistoryViewModel : ObservableObject
{
    /// <summary>
    /// How long a drive action may run before the busy status shows.
    /// </summary>
    private static readonly TimeSpan BusyStatusDelay = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Snapshots that take part in a comparison at the same time.
    /// </summary>
    private const int COMPARED_SNAPSHOTS = 2;

    /// <summary>
    /// Snapshots shown on a page.
    /// </summary>
    private const int PAGE_SIZE = 10;

    /// <summary>
    /// Mark shown in front of the base snapshot.
    /// </summary>
    private const string MARK_A = "A";

    /// <summary>
    /// Mark shown in front of the snapshot compared with the base.
    /// </summary>
    internal const string MARK_B = "B";

    private readonly IDriveSnapshotService __SnapshotService = ApplicationServiceLocator.GetService<IDriveSnapshotService>();
    private readonly IDialogService __DialogService = ApplicationServiceLocator.GetService<IDialogService>();
    private readonly ITelemetryService __TelemetryService = ApplicationServiceLocator.GetService<ITelemetryService>();
    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository = ApplicationServiceLocator.GetService<IApplicationSettingsRepository>();
    private readonly IStartupArguments __StartupArguments = ApplicationServiceLocator.GetService<IStartupArguments>();
    private readonly ILogger<DriveHistoryViewModel> __Logger = ApplicationServiceLocator.GetService<ILogger<DriveHistoryViewModel>>();

    /// <summary>
    /// Drive the history presents.
    /// </summary>
    private DeviceInfo __Device;

    /// <summary>
    /// Counts the drives shown, so a late answer doesn't touch the next one.
    /// </summary>
    private int __Generation;

    /// <summary>
    /// Header text, with the number of snapshots when there are some.
    /// </summary>
    public string Title
    {
        get
        {
            if (Items.Count == 0)
            {
                return StringConstants.DriveHistory_Title;
            }
            return $"{StringConstants.DriveHistory_Title} ({Items.Count})";
        }
    }

    /// <summary>
    /// Drive already has snapshots, the history table shows.
    /// </summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>
    /// There are more snapshots than fit a page, the pager shows.
    /// </summary>
    public bool HasPages => Items.Count > PAGE_SIZE;

    /// <summary>
    /// Message shown instead of the table while nothing has been taken yet.
    /// </summary>
    public bool IsEmpty => !IsBusy && !HasItems;

    /// <summary>
    /// Message shown while a snapshot is taken, the first one or a later one.
    /// </summary>
    public string BusyText => HasItems
        ? StringConstants.DriveHistory_TakingSnapshot
        : StringConstants.DriveHistory_TakingFirstSnapshot;

    /// <summary>
    /// Snapshots of the drive, as the history list builds them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title), nameof(HasItems), nameof(HasPages), nameof(BusyText), nameof(IsEmpty))]
    private IReadOnlyList<HistorySnapshotRowViewModel> __Items = [];

    /// <summary>
    /// Items of <see cref="Items"/> grouped into days, of a page only.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<HistoryDayGroup> __PageGroups = [];

    /// <summary>
    /// Texts of the compare button for every count of marked rows.
    /// </summary>
    public IReadOnlyList<string> CompareSelectedTexts { get; } = Enumerable.Range(0, COMPARED_SNAPSHOTS + 1)
        .Select(FormatCompareSelected).ToList();

    /// <summary>
    /// Index of the shown page of <see cref="Items"/>.
    /// </summary>
    [ObservableProperty]
    private int __PageIndex;

    /// <summary>
    /// Base snapshot of the comparison, marked with the first letter.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CompareSelectedText), nameof(HasMarks), nameof(NeedsSecondMark))]
    [NotifyCanExecuteChangedFor(nameof(CompareSelectedCommand))]
    private HistorySnapshotRowViewModel __MarkedA;

    /// <summary>
    /// Snapshot compared with <see cref="MarkedA"/>.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CompareSelectedText), nameof(HasMarks), nameof(NeedsSecondMark))]
    [NotifyCanExecuteChangedFor(nameof(CompareSelectedCommand))]
    private HistorySnapshotRowViewModel __MarkedB;

    /// <summary>
    /// Drive is being inspected, no action may start.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TakeSnapshotCommand), nameof(CompareWithCurrentCommand))]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    private bool __IsBusy;

    /// <summary>
    /// Another action with the same drive is running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TakeSnapshotCommand), nameof(CompareWithCurrentCommand))]
    [NotifyPropertyChangedFor(nameof(DriveBusyTooltip))]
    private bool __IsDriveBusy;

    /// <summary>
    /// Text shown in the tooltip of the buttons a running drive action disables,
    /// <c>null</c> when the drive is free.
    /// </summary>
    public string DriveBusyTooltip => IsDriveBusy
        ? StringConstants.DriveDetails_BusyActionTooltip
        : null;

    /// <summary>
    /// Raised with the snapshot the user wants to look at on its own.
    /// </summary>
    public event EventHandler<DriveSnapshotEntity> SnapshotOpened;

    /// <summary>
    /// The drive busy message and progress bar are shown, see <see cref="ShowBusyStatusLater"/>.
    /// </summary>
    [ObservableProperty]
    private bool __IsBusyStatusShown;

    /// <summary>
    /// The drive busy message shown only after the action takes longer than <see cref="BusyStatusDelay"/>,
    /// so a fast change doesn't make the table blink.
    /// </summary>
    private CancellationTokenSource __BusyStatusDelay;

    /// <summary>
    /// Whether the drive accepts a new action — nothing runs on it and a drive is shown.
    /// </summary>
    private bool CanReadDrive() => !IsBusy && !IsDriveBusy && __Device != null;

    /// <summary>
    /// Any earlier delay is cancelled and the status hidden first, so a delay started for an
    /// earlier busy period can never show the status during a later one.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        __BusyStatusDelay?.Cancel();
        __BusyStatusDelay = null;
        IsBusyStatusShown = false;

        if (value)
        {
            __BusyStatusDelay = new CancellationTokenSource();
            ShowBusyStatusLater(__BusyStatusDelay.Token);
        }
    }

    private async void ShowBusyStatusLater(CancellationToken token)
    {
        try
        {
            await Task.Delay(BusyStatusDelay, token);
        }
        catch (OperationCanceledException)
        {
            // The action ended before the delay did.
            return;
        }

        // IsBusy is read again because the delay may finish after IsBusy turned false and before
        // the token was cancelled; the status then stays hidden.
        IsBusyStatusShown = IsBusy;
    }

    /// <summary>
    /// Both snapshots of a comparison are marked.
    /// </summary>
    private bool CanCompareSelected() => MarkedCount == COMPARED_SNAPSHOTS;

    /// <summary>
    /// At least one row is marked.
    /// </summary>
    public bool HasMarks => MarkedCount > 0;

    /// <summary>
    /// Another snapshot must be picked to compare with the one already marked.
    /// </summary>
    public bool NeedsSecondMark => MarkedCount == 1;

    /// <summary>
    /// How many rows are marked.
    /// </summary>
    private int MarkedCount =>
        (MarkedA != null ? 1 : 0) +
        (MarkedB != null ? 1 : 0);

    /// <summary>
    /// Text of the button, with how many rows are marked and how many can be picked.
    /// </summary>
    public string CompareSelectedText => FormatCompareSelected(MarkedCount);

    private static string FormatCompareSelected(int marked)
    {
        return string.Format(StringConstants.DriveHistory_CompareSelected, marked, COMPARED_SNAPSHOTS);
    }

    /// <summary>
    /// Shows the given drive and reads the snapshots it already has.
    /// </summary>
    public void Reset(DeviceInfo device)
    {
        // Raising the generation makes a Load or RunBusy still awaiting for the previous drive
        // return without touching IsBusy or the list of the new drive.
        __Generation++;
        __Device = device;
        // Busy is set right away so the empty message doesn't show before Load has run. When
        // another action holds the drive, Load skips the initial snapshot, so busy stays off.
        IsBusy = device != null && !IsDriveBusy;
        // Marks are cleared before Items is replaced, so the rows of the previous drive lose their
        // letters.
        SetMarks(null, null);
        Items = [];
        PageIndex = 0;
        ShowPage();
        // Shows what the store already holds for the new drive while Load may still be adding the
        // initial snapshot.
        Refresh();
    }

    /// <summary>
    /// Makes sure the drive has its initial snapshot, then reads the history again.
    /// </summary>
    public async Task Load()
    {
        DeviceInfo device = __Device;
        if (device == null)
        {
            return;
        }

        // Taken before the awaits, so it can be compared with the current generation once they
        // finish.
        int generation = __Generation;

        // The section state doesn't depend on the drive,
        // so it's read on every Load rather than listening for changes.
        IsExpanded = ReadExpandedSetting();

        try
        {
            // When another action holds the drive, no initial snapshot is taken, but the history
            // is still read below.
            if (!IsDriveBusy)
            {
                IsBusy = true;
                // The live details are awaited first and then handed to the service; without a
                // LiveDetails delegate they are null.
                await __SnapshotService.EnsureInitial(device, await GetLiveDetails());
            }
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't take the initial inspection of {Model}", device.Model);
        }

        // Reset ran meanwhile for another drive. That call already set IsBusy and the list, so
        // nothing is changed here.
        if (generation != __Generation)
        {
            return;
        }

        IsBusy = false;
        Refresh();
    }

    public Func<Task<DeviceDetails>> LiveDetails { get; set; }

    private Task<DeviceDetails> GetLiveDetails()
    {
        // Without a delegate the service gets null details instead of a failing task.
        return LiveDetails?.Invoke() ?? Task.FromResult<DeviceDetails>(null);
    }

    /// <summary>
    /// Reads the snapshots describing the drive. Marked snapshots are taken over by identity,
    /// so a snapshot recognized stays marked after every other row moved.
    /// </summary>
    public void Refresh()
    {
        if (__Device == null)
        {
            return;
        }

        // Ids are kept because Build creates new row objects, so the marked rows can only be found
        // again by snapshot id.
        Guid? markedA = MarkedA?.Snapshot.Id;
        Guid? markedB = MarkedB?.Snapshot.Id;

        try
        {
            Items = HistoryListBuilder.Build(__SnapshotService.GetHistory(__Device));
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't read the history of {Model}", __Device.Model);
            Items = [];
        }

        foreach (HistorySnapshotRowViewModel item in Items)
        {
            // Each rebuilt row gets this view model as its owner.
            item.Owner = this;
        }

        // Each mark stays in its own slot, a snapshot that is gone leaves its slot empty.
        SetMarks(
            Items.FirstOrDefault(it => it.Snapshot.Id == markedA),
            Items.FirstOrDefault(it => it.Snapshot.Id == markedB));

        // Keeps the page inside the new count. For example, 25 items give a last index of (25 - 1)
        // / 10 = 2, so page 3 becomes 2. With 0 items the index becomes 0.
        PageIndex = Math.Min(PageIndex, Math.Max(0, (Items.Count - 1) / PAGE_SIZE));
        ShowPage();
    }

    /// <summary>
    /// Shows the previous page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
    private void PreviousPage()
    {
        PageIndex--;
    }

    /// <summary>
    /// Shows the next page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
    private void NextPage()
    {
        PageIndex++;
    }

    private bool CanGoToPreviousPage() => PageIndex > 0;

    /// <summary>
    /// For example, on page 1 with 20 items, (1 + 1) * 10 = 20 is not below 20, so there is no next
    /// page.
    /// </summary>
    private bool CanGoToNextPage() => (PageIndex + 1) * PAGE_SIZE < Items.Count;

    /// <summary>
    /// Range of the shown snapshots and their total count.
    /// </summary>
    public string PageText => string.Format(
        StringConstants.DriveHistory_PageRange,
        PageIndex * PAGE_SIZE + 1,
        Math.Min((PageIndex + 1) * PAGE_SIZE, Items.Count),
        Items.Count);

    partial void OnPageIndexChanged(int value)
    {
        ShowPage();
    }

    /// <summary>
    /// Fills <see cref="PageGroups"/> with the page <see cref="PageIndex"/> points into.
    /// </summary>
    private void ShowPage()
    {
        // Days are grouped against the current local time, so the grouping of the same items can
        // change after midnight.
        PageGroups = HistoryListBuilder.GroupByDay(Items.Skip(PageIndex * PAGE_SIZE).Take(PAGE_SIZE), DateTime.Now);
        // PageText and the pager commands depend on PageIndex and Items, which the generated
        // properties don't report, so they are notified here.
        OnPropertyChanged(nameof(PageText));
        PreviousPageCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The application was started under Windows PE.
    /// </summary>
    public bool IsWinPE => __StartupArguments?.IsWinPE ?? false;

    /// <summary>
    /// Whether the section is expanded, read on every Load, see <see cref="Load"/>.
    /// </summary>
    [ObservableProperty]
    private bool __IsExpanded = true;

    /// <summary>
    /// Folds or opens the history section and remembers the state for the next start.
    /// </summary>
    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;

        try
        {
            // The state toggles on screen even if saving fails; the next Load reads the saved
            // value back.
            __ApplicationSettingsRepository.ModifyAndNotify(it => it.IsDriveHistoryExpanded = IsExpanded);
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't save the history section state");
        }
    }

    /// <summary>
    /// Dumps the current drive state as a new snapshot.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReadDrive))]
    private async Task TakeSnapshot()
    {
        if (!await RunBusy(async () => await __SnapshotService.TakeManual(__Device, await GetLiveDetails())))
        {
            return;
        }

        // The event is reported only when RunBusy returned true, so not after a change of drive.
        __TelemetryService.FireEvent(DriveTelemetry
            .Create("Drive_Take_Snapshot", __Device));

        // The list goes back to the first page, where the fresh snapshot shows.
        PageIndex = 0;
        Refresh();
    }

    /// <summary>
    /// Compares the current drive state with the given snapshot.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReadDrive))]
    private async Task CompareWithCurrent(HistorySnapshotRowViewModel row)
    {
        // Stays null when reading fails, which stops the comparison below.
        DriveSnapshotEntity current = null;

        bool ok = await RunBusy(async () =>
        {
            current = await __SnapshotService.ReadCurrent(__Device, await GetLiveDetails());
        });

        if (!ok || current == null)
        {
            return;
        }

        FireCompareTelemetry("Current");
        await ShowComparison(row.Snapshot, current, current);
    }

    /// <summary>
    /// Compares the two marked snapshots against each other.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCompareSelected))]
    private Task CompareSelected()
    {
        FireCompareTelemetry("Snapshot");
        // The command runs only while both marks are set, so neither Snapshot access meets a null
        // row.
        return ShowComparison(MarkedA.Snapshot, MarkedB.Snapshot);
    }

    /// <summary>
    /// Shows the comparison of two readings in a popup; a current reading that is not stored yet can
    /// be saved from there.
    /// </summary>
    private async Task ShowComparison(DriveSnapshotEntity a, DriveSnapshotEntity b, DriveSnapshotEntity current = null)
    {
        var popup = new PopupBuilder()
            .WithCaption(StringConstants.DriveCompare_Caption)
            .WithSecondaryButtonName(StringConstants.DriveCompare_Close)
            .WithInnerTemplateName("DriveComparisonPopupTemplate")
            .WithViewModel(new DriveComparisonViewModel(DriveSnapshotComparer.Compare(a, b), current, it =>
            {
                __SnapshotService.Save(it);
                Refresh();
            }))
            .BuildActionPopup<DriveComparisonViewModel>();

        try
        {
            await App.ShowDialog(popup);
        }
        finally
        {
            App.CloseDialog();
        }
    }

    // Reports a comparison, telling whether the snapshot was compared with another snapshot or the current state.
    private void FireCompareTelemetry(string with)
    {
        TelemetryEvent telemetryEvent = DriveTelemetry.Create("Drive_Compare_Snapshots", __Device);
        telemetryEvent.WithProperty("With", with);
        __TelemetryService.FireEvent(telemetryEvent);
    }

    /// <summary>
    /// Marked snapshot is taken off; an unmarked one becomes the second mark,
    /// or starts a new pair when none or both are marked.
    /// </summary>
    [RelayCommand]
    private void ToggleMark(HistorySnapshotRowViewModel row)
    {
        // Taking off A moves B into the base slot, so the remaining mark is always A.
        if (row == MarkedA)
        {
            SetMarks(MarkedB, null);
            return;
        }

        // The second slot is cleared and A stays the base.
        if (row == MarkedB)
        {
            SetMarks(MarkedA, null);
            return;
        }

        // With no marks, or with both slots full, the row starts a new pair as A and the old pair
        // is dropped.
        if (MarkedA == null || MarkedB != null)
        {
            SetMarks(row, null);
            return;
        }

        SetMarks(MarkedA, row);
    }

    /// <summary>
    /// Marks the given pair, paints the letters and clears the marks of the rows marked before.
    /// </summary>
    private void SetMarks(HistorySnapshotRowViewModel a, HistorySnapshotRowViewModel b)
    {
        // Letters are cleared from the old rows before the new ones are painted. A row that is
        // both in the old and the new pair therefore ends with its new letter.
        if (MarkedA != null)
        {
            MarkedA.Mark = null;
        }

        if (MarkedB != null)
        {
            MarkedB.Mark = null;
        }

        // Setting these properties refreshes the button text and the can-execute state of
        // CompareSelectedCommand.
        MarkedA = a;
        MarkedB = b;

        if (a != null)
        {
            a.Mark = MARK_A;
        }

        if (b != null)
        {
            b.Mark = MARK_B;
        }
    }

    /// <summary>
    /// Shows the snapshot on its own.
    /// </summary>
    [RelayCommand]
    private void Open(HistorySnapshotRowViewModel row) => SnapshotOpened?.Invoke(this, row.Snapshot);

    /// <summary>
    /// Turns the name label into a field holding its text. One name is edited at the time,
    /// so entering another field finishes the one before.
    /// </summary>
    [RelayCommand]
    public void BeginRename(HistorySnapshotRowViewModel row)
    {
        // The list is copied because CommitRename may call Refresh, which replaces Items during
        // the loop.
        foreach (HistorySnapshotRowViewModel other in Items.Where(it => it.IsEditing && it != row).ToList())
        {
            CommitRename(other);
        }

        // A commit may have rebuilt the rows, so the row is looked up again by snapshot id.
        Guid id = row.Snapshot.Id;
        row = Items.FirstOrDefault(it => it.Snapshot.Id == id) ?? row;

        // Without a custom name, the field starts with the default name. Saving that default
        // unchanged clears the custom name again.
        row.EditName = row.Snapshot.Name ?? row.DefaultName;
        row.IsEditing = true;
    }

    /// <summary>
    /// Saves the edited name and turns the field back into a label.
    /// </summary>
    public void CommitRename(HistorySnapshotRowViewModel row)
    {
        if (!row.IsEditing)
        {
            return;
        }

        // The flag is cleared first, so a second commit for the same row, such as one from a lost
        // focus, returns at the check above.
        row.IsEditing = false;

        string name = row.EditName?.Trim();

        // An empty field or the default name clears the custom name.
        if (string.IsNullOrEmpty(name) || name == row.DefaultName)
        {
            name = null;
        }

        // The service is not called when the saved name would stay the same, including null for
        // null.
        if (name == row.Snapshot.Name)
        {
            return;
        }

        try
        {
            __SnapshotService.Rename(row.Snapshot.Id, name);
            // Rebuilds the rows, so the edited row is replaced by one with the new name.
            Refresh();
        }
        catch (Exception ex)
        {
            // On failure the field is already closed and the old name still shows.
            __Logger.LogWarning(ex, "Can't rename snapshot {Id}", row.Snapshot.Id);
        }
    }

    /// <summary>
    /// Removes the snapshot after the user confirms it.
    /// </summary>
    [RelayCommand]
    private async Task Delete(HistorySnapshotRowViewModel row)
    {
        DialogResult result = await __DialogService.ShowConfirmation(
            StringConstants.DriveHistory_DeleteSnapshotCaption,
            string.Format(StringConstants.DriveHistory_DeleteSnapshotMessage, row.Name),
            StringConstants.Delete,
            StringConstants.Cancel);

        if (result != DialogResult.Yes)
        {
            return;
        }

        // A failed delete is only logged, and the list is read again in either case.
        Run(() => __SnapshotService.Delete(row.Snapshot.Id));
        Refresh();
    }

    /// <summary>
    /// Runs an action over the drive, surfaced as busy, and rejects a stale result.
    /// </summary>
    private async Task<bool> RunBusy(Func<Task> action)
    {
        int generation = __Generation;
        DeviceInfo device = __Device;

        IsBusy = true;
        try
        {
            // A failure is logged, not thrown. The method still returns true for the current
            // drive, so callers check their own result.
            await action();
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't read the drive state of {Model}", device?.Model);
        }

        // The drive changed while the action ran. IsBusy belongs to the new drive now and is left
        // as Reset set it.
        if (generation != __Generation)
        {
            return false;
        }

        IsBusy = false;
        return true;
    }

    /// <summary>
    /// Runs a synchronous drive change, logging a failure instead of crashing the view.
    /// </summary>
    private void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't change the history of {Model}", __Device?.Model);
        }
    }

    private bool ReadExpandedSetting()
    {
        try
        {
            return __ApplicationSettingsRepository
                .FindLastOrCreate()
                .IsDriveHistoryExpanded;
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Can't read the history section state");
            // A failed read falls back to expanded, the same as the field's initial value.
            return true;
        }
    }
}
