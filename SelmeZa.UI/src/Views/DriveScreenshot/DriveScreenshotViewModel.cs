/*
 * Builds the display state for a drive screenshot from a page view model. Counters, key and full
 * SMART rows, and USB rows are computed once in the constructor; the flags and column lists
 * derived from them are recomputed on each read. Two modes are restored from the page at
 * construction and written back through SaveModes by each of the four commands: whether the full
 * SMART table is shown, and whether raw values replace decoded ones. The generated IsSmartExpanded
 * and IsRawShown properties raise change notifications for the computed properties that depend on
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Properties;
using SelmeZa.Infrastructure.Updater;
using SelmeZa.UI.Controls;

namespace SelmeZa.UI.Views.DriveScreenshot;

public partial class DriveScreenshotViewModel : ObservableObject
{
    public DriveScreenshotViewModel(DrivePageViewModel page)
    {
        Page = page;
        // NVMe drives take their counters from the detail data, and other drives take them from
        // the page's ATA counter groups.
        Counters = page.ShowsNvmeDetails
            ? DriveScreenshotFormatter.GetNvmeCounters(page.Details)
            : DriveScreenshotFormatter.GetAtaCounters(page.AtaCounterGroups);
        __KeySmartRows = DriveScreenshotFormatter.GetKeySmartRows(page.Details, Temperatures.UserScale);
        __AllSmartRows = DriveScreenshotFormatter.GetAllSmartRows(page.Details, Temperatures.UserScale);
        __UsbRows = DriveScreenshotFormatter.GetUsbRows(page.Details, page.DeviceInfo?.Model);
        // Uses the read time of the viewed snapshot, or the current UTC time when no snapshot is
        // viewed.
        ReadAt = DriveHistoryFormatter.FormatDate(page.ViewedSnapshot?.ReadAtUtc ?? System.DateTime.UtcNow);
        var (full, raw) = page.ReadScreenshotModes();
        __WantsFullSmart = full;
        IsRawShown = raw;
        // The full table is shown only if it was wanted and the full set has more rows than the
        // key set. __WantsFullSmart still holds the stored wish when expansion is impossible.
        IsSmartExpanded = __WantsFullSmart && CanExpandSmart;
    }

    public DrivePageViewModel Page { get; }
    public IReadOnlyList<HealthCounterView> Counters { get; }
    public bool HasCounters => Counters.Count > 0;

    public string ReadAt { get; }

    /// <summary>
    /// Negative minor or build parts are clamped to 0. For example, Version(2, 1) has Build -1,
    /// which gives "SelmeZa 2.1.0".
    /// </summary>
    public string ProductName => $"{"SelmeZa"} {VersionHandler.Version.Major}.{System.Math.Max(VersionHandler.Version.Minor, 0)}.{System.Math.Max(VersionHandler.Version.Build, 0)}";

    public string Website => "disktool.example";

    public string HealthNote => string.Join(" · ", Page.HealthReasons.Select(it => it.Text));

    public string HealthNoteTooltip => string.Join(System.Environment.NewLine,
        Page.HealthReasons.Select(it => it.Tooltip).Where(it => !string.IsNullOrEmpty(it)));

    public bool ShowsTemperatureNote => Page.HasTemperatureNote && (Page.IsTemperatureWarm || Page.IsTemperatureHot);

    /// <summary>
    /// A fraction of 0.875 gives 87.5, which rounds away from zero to "88%".
    /// </summary>
    public string EnduranceLeft => $"{System.Math.Round(Page.EnduranceRemainingFraction * 100d, System.MidpointRounding.AwayFromZero)}%";

    public bool ShowsNvmeRevision => Page.ShowsNvmeDetails && Page.NvmeRevision != DeviceDetailsFormatter.Unavailable;

    public bool ShowsHealthCards => Page.ShowsHealthCards && !Page.ShowsBridgeHealthNote;

    public bool IsBlockedByBridge => Page.ShowsBridgeBanner;

    public string UsbTitle => IsBlockedByBridge
        ? StringConstants.DriveScreenshot_UsbBridge
        : StringConstants.DriveDetails_UsbDetails;

    public bool IsLinkBelowCapability => Page.IsLinkBelowCapability && Page.HasLinkMaximum;

    public string LinkConnection => DriveScreenshotFormatter.FormatLinkConnection(Page.Details);

    public string DriveKind => DriveScreenshotFormatter.FormatDriveKind(Page.Details);

    public string DirectDriveKind => DriveScreenshotFormatter.FormatDirectDriveKind(Page.Details);

    public string UnknownLinkMaximum => DriveScreenshotFormatter.FormatUnknownLinkMaximum(Page.Details);

    public bool HasSmart => __AllSmartRows.Count > 0;

    public bool CanExpandSmart => __AllSmartRows.Count > __KeySmartRows.Count;

    public bool ShowsCounters => HasCounters && !IsSmartExpanded;

    public bool ShowsSmartSummary => HasSmart && !IsSmartExpanded;

    /// <summary>
    /// The ATA table is suppressed whenever NVMe attributes exist, so at most one table is shown.
    /// </summary>
    public bool ShowsAtaTable => IsSmartExpanded && Page.SmartAttributes.Count > 0 && Page.NvmeSmartAttributes.Count == 0;

    public bool ShowsNvmeTable => IsSmartExpanded && Page.NvmeSmartAttributes.Count > 0;

    public string SmartTitle => string.Format(IsRawShown
        ? StringConstants.DriveScreenshot_SmartTitleRaw
        : StringConstants.DriveScreenshot_SmartTitle, StringConstants.DriveScreenshot_Selected);

    private IReadOnlyList<SmartSummaryRow> ShownSmartRows
    {
        get
        {
            if (!IsRawShown)
            {
                return __KeySmartRows;
            }

            // In raw mode each key row is copied with Value replaced by RawValue, leaving the
            // stored rows unchanged.
            IReadOnlyList<SmartSummaryRow> shown = __KeySmartRows.Select(it => it with { Value = it.RawValue }).ToList();
            return shown;
        }
    }

    /// <summary>
    /// The left column takes the larger half: 5 rows give 3 left and 2 right, and 0 rows give two
    /// empty columns.
    /// </summary>
    private int LeftSmartRowCount => (ShownSmartRows.Count + 1) / 2;

    public IReadOnlyList<SmartSummaryRow> LeftSmartRows => ShownSmartRows.Take(LeftSmartRowCount).ToList();

    public IReadOnlyList<SmartSummaryRow> RightSmartRows => ShownSmartRows.Skip(LeftSmartRowCount).ToList();

    public bool HasUsbRows => __UsbRows.Count > 0;

    private int LeftUsbRowCount => (__UsbRows.Count + 1) / 2;

    public IReadOnlyList<SmartSummaryRow> LeftUsbRows => __UsbRows.Take(LeftUsbRowCount).ToList();

    public IReadOnlyList<SmartSummaryRow> RightUsbRows => __UsbRows.Skip(LeftUsbRowCount).ToList();

    /// <summary>
    /// Expanding swaps the counters and summary for a full table, so every visibility flag that
    /// depends on expansion is re-notified.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SmartTitle))]
    [NotifyPropertyChangedFor(nameof(ShowsCounters))]
    [NotifyPropertyChangedFor(nameof(ShowsSmartSummary))]
    [NotifyPropertyChangedFor(nameof(ShowsAtaTable))]
    [NotifyPropertyChangedFor(nameof(ShowsNvmeTable))]
    private bool __IsSmartExpanded;

    /// <summary>
    /// Raw mode changes the values in both summary columns, so both lists are re-notified.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SmartTitle))]
    [NotifyPropertyChangedFor(nameof(LeftSmartRows))]
    [NotifyPropertyChangedFor(nameof(RightSmartRows))]
    private bool __IsRawShown;

    [ObservableProperty] private bool __IsCopiedNoticeVisible;

    private readonly IReadOnlyList<SmartSummaryRow> __KeySmartRows;
    private readonly IReadOnlyList<SmartSummaryRow> __AllSmartRows;
    private readonly IReadOnlyList<SmartSummaryRow> __UsbRows;
    private bool __WantsFullSmart;
    private int __CopyCount;

    [RelayCommand]
    private void ShowOverview()
    {
        IsSmartExpanded = __WantsFullSmart = false;
        SaveModes();
    }

    [RelayCommand]
    private void ShowFullSmart()
    {
        IsSmartExpanded = __WantsFullSmart = true;
        SaveModes();
    }

    [RelayCommand]
    private void ShowDecoded()
    {
        IsRawShown = false;
        SaveModes();
    }

    [RelayCommand]
    private void ShowRaw()
    {
        IsRawShown = true;
        SaveModes();
    }

    private void SaveModes()
    {
        // Saves the wish rather than IsSmartExpanded, so a wish that could not apply at
        // construction survives a raw/decoded switch.
        Page.SaveScreenshotModes(__WantsFullSmart, IsRawShown);
    }

    public async Task ShowCopiedNotice()
    {
        // Each call takes a new sequence number, and after the delay only the latest call hides
        // the notice. A second copy during the delay therefore keeps the notice visible for its
        // full duration.
        int copy = ++ __CopyCount;
        IsCopiedNoticeVisible = true;
        await Task.Delay(CopiedNoticeContent.ShowDuration);
        if (copy == __CopyCount)
        {
            IsCopiedNoticeVisible = false;
        }
    }
}
