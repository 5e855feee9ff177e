using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL;
using SelmeZa.BL.DriveDetails;
using SelmeZa.BL.Erase;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Domain.Enums;
using SelmeZa.Domain.Services;
using SelmeZa.UI.Converters;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;
using System;
using System.Linq;
using CommonStrings = SelmeZa.Common.Properties.StringConstants;

namespace SelmeZa.UI.Views;

/// <summary>
/// ViewModel for drive page — detailed view of a single device.
/// </summary>
public partial class DrivePageViewModel : NavigationBase
{
    /// <summary>True when the page is viewing a saved snapshot from browse mode.</summary>
    public bool IsViewingSnapshot => ViewedSnapshot != null;

    /// <summary>
    /// A snapshot preview shows stored data, so the busy note applies only to the live view.
    /// </summary>
    public bool ShowsBusyNote => AreDetailsStale && !IsViewingSnapshot;

    /// <summary>
    /// Reading a freed drive has its own message; otherwise the note names the device type, falling
    /// back to the default type when no device info is loaded.
    /// </summary>
    public string BusyNoteText => __IsReadingFreedDrive
        ? CommonStrings.DriveDetails_BusyReading
        : DeviceDetailsFormatter.FormatBusyNoData(DeviceInfo?.DeviceType ?? default(DeviceType));

    /// <summary>
    /// The back link hides only while the last snapshot is previewed, since that preview already
    /// stands for the current read.
    /// </summary>
    public bool ShowsBackToCurrent => !IsPreviewingLastSnapshot;

    /// <summary>History row for the viewed snapshot — carries its change count.</summary>
    public HistorySnapshotRowViewModel? ViewedSnapshotRow =>
        ViewedSnapshot == null
            ? null
            : History.Items.FirstOrDefault(it => it.Snapshot.Id == ViewedSnapshot.Id);

    /// <summary>Display name of the snapshot shown in the Snapshot section header.</summary>
    public string SnapshotTitle =>
        ViewedSnapshot == null
            ? string.Empty
            : DriveHistoryFormatter.GetName(ViewedSnapshotRow?.Snapshot ?? ViewedSnapshot);

    /// <summary>Read date plus relative time of the snapshot being previewed.</summary>
    public string SnapshotMetaText
    {
        get
        {
            if (ViewedSnapshot == null)
            {
                return string.Empty;
            }

            // ReadAtUtc is normalised with ToUniversalTime before subtracting, so a value stored
            // as local time still yields the right age.
            var age = DateTime.UtcNow - ViewedSnapshot.ReadAtUtc.ToUniversalTime();
            var ago = string.Format(CommonStrings.DriveHistory_Ago,
                SecondsToReadableStringConverter.Humanize(DateTimeOffset.Now - (age < TimeSpan.Zero ? TimeSpan.Zero : age)));
            var when = DriveHistoryFormatter.FormatDate(ViewedSnapshot.ReadAtUtc) + " · " + ago;
            return IsPreviewingLastSnapshot ? when + " · " + CommonStrings.DriveHistory_ReadingDrive : when;
        }
    }

    /// <summary>True when the viewed snapshot changed relative to the one before it.</summary>
    public bool HasChangedSince => ChangedSinceCount > 0;

    /// <summary>True when previewing a snapshot that matches its predecessor exactly.</summary>
    public bool HasNoChangesSince => ChangedSinceCount == 0;

    /// <summary>Count-aware text for the styled change pill in the snapshot banner.</summary>
    public string ChangedSinceText => ChangedSinceCount switch
    {
        null => string.Empty,
        0 => CommonStrings.DriveHistory_NoChangesSince,
        1 => CommonStrings.DriveHistory_ChangedSinceOne,
        _ => string.Format(CommonStrings.DriveHistory_ChangedSince, ChangedSinceCount),
    };

    /// <summary>"SMART not reported" reads as a defect on a fine USB flash card, so the banner
    /// should not yell about it there; any other reason still applies.</summary>
    public string SnapshotFailureText => ViewedSnapshot == null
        || (ShowsUsbFlashDetails && IsMissingSmart(ViewedSnapshot.Failure))
            ? string.Empty
            : DriveHistoryFormatter.FormatFailure(ViewedSnapshot);

    /// <summary>
    /// Both failures are treated as SMART being absent, which on a USB flash card is expected
    /// rather than a defect.
    /// </summary>
    private static bool IsMissingSmart(DriveReadFailure? failure) =>
        failure == DriveReadFailure.SmartNotSupported || failure == DriveReadFailure.BridgeWithoutSmart;

    /// <summary>Raised after the page has switched between the live read and a snapshot preview.</summary>
    public event EventHandler? SnapshotShown;

    /// <summary>
    /// History is hidden for emulator devices and for adapters with no drive.
    /// </summary>
    public bool ShowsHistory => !IsEmulatorDevice && !IsEmptyAdapter;

    /// <summary>True when this is a locked ATA drive that supports an in-page unlock.</summary>
    public bool ShowsUnlock => DeviceInfo?.SecurityLock == SelmeZa.Domain.Enums.SecurityLock.Ata;

    public string UnlockTooltip => AreDetailsStale
        ? CommonStrings.DriveDetails_BusyActionTooltip
        : CommonStrings.AtaUnlock_Tooltip;

    /// <summary>
    /// A non-overwrite erase running here, one reported by another process, and a sanitize reported
    /// for the device path all count as running; any one of them marks details stale.
    /// </summary>
    public bool IsFirmwareEraseRunning => IsFirmwareEraseRunningHere || __IsFirmwareEraseRunningInAnotherProcess || IsSanitizeReported;

    private bool IsFirmwareEraseRunningHere
    {
        get
        {
            // Only an Erase process whose settings parse as EraseSettings counts; any other
            // process type, or an erase without settings, returns false.
            if (ProcessOnDevice is { Type: ProcessType.Erase } erase
                && erase.GetSettings<EraseSettings>() is { } settings)
            {
                // Overwrite modes rewrite data through normal writes, so only the remaining modes
                // count as a firmware erase that leaves details stale.
                return settings.Mode.IsOverwrite() == false;
            }

            return false;
        }
    }

    public bool IsReadingFreedDrive => __IsReadingFreedDrive;

    public bool AreDetailsStale => IsFirmwareEraseRunning || __IsReadingFreedDrive;

    bool ArePartitionsLocked => UnreadableReasonOfDevice == UnreadableReason.AtaLocked;

    bool IsSanitizeReported => UnreadableReasonOfDevice == UnreadableReason.Sanitizing;

    /// <summary>
    /// A null device path is passed through; the reason lookup decides what that yields.
    /// </summary>
    UnreadableReason UnreadableReasonOfDevice => __UnreadableDrives.ReasonOf(DeviceInfo?.DevicePath);

    /// <summary>True while partitions are locked, a sanitize is running or the device is being
    /// written — every row hides its drive label and clear sizes, and the Details tab carries the notice.</summary>
    public bool ArePartitionsUnreadable => ArePartitionsLocked
        || IsSanitizeReported
        || IsDeviceBeingWritten;

    /// <summary>True when details have not arrived yet — every section shows its loading
    /// placeholder until they do, and a failed read flips the banner in its place.</summary>
    public bool IsAwaitingDetails => IsDetailsLoading && Details is null;

    public string CapacityRounded => DeviceDetailsFormatter.FormatCapacityRounded(DeviceInfo);

    public string CapacityBinary => DeviceDetailsFormatter.FormatCapacityBinary(DeviceInfo);

    public string CapacityBinaryTooltip => DeviceDetailsFormatter.FormatCapacityBinaryTooltip(DeviceInfo);

    public string Firmware => DeviceDetailsFormatter.FormatFirmware(Details);

    public string NvmeRevision => DeviceDetailsFormatter.FormatNvmeRevision(Details);

    public string SectorFormat => DeviceDetailsFormatter.FormatSectorFormat(Details);

    public string ErrorHistory => AtaDetailsFormatter.FormatErrorHistory(Details);

    /// <summary>
    /// During an erase or fresh read, an unknown link kind shows the busy value instead of an empty
    /// or misleading connection; a link kind already known is still formatted.
    /// </summary>
    public string LinkConnection => AreDetailsStale && (Details?.Link.Kind ?? default(LinkKind)) == default(LinkKind)
        ? CommonStrings.DriveDetails_BusyValue
        : DeviceDetailsFormatter.FormatLinkConnection(Details);

    /// <summary>Highest speed/width the drive supports.</summary>
    public string LinkMaximum => DeviceDetailsFormatter.FormatLinkMaximum(Details);

    /// <summary>Label of the speed/lanes table cell that shows the maximum.</summary>
    public string LinkMaximumLabel => DeviceDetailsFormatter.FormatLinkMaximumLabel(Details);

    public bool HasLinkMaximum => DeviceDetailsFormatter.HasLinkMaximum(Details);

    public bool IsLinkAtCapability => DeviceDetailsFormatter.IsLinkAtCapability(Details);

    /// <summary>Bus name under the drive type, falling back to the address chain's medium segment.</summary>
    public string BusType => DeviceDetailsFormatter.FormatBusType(DeviceInfo);

    /// <summary>Controller, namespace and port for the Identity column's location footer.</summary>
    public string Location => DeviceDetailsFormatter.FormatLocation(Details);

    public string LinkTooltip => DeviceDetailsFormatter.FormatLinkTooltip(Details);

    public string NvmeRevisionTooltip => DeviceDetailsFormatter.FormatNvmeRevisionTooltip(Details);

    public string SectorFormatTooltip => DeviceDetailsFormatter.FormatSectorFormatTooltip(Details);

    /// <summary>Badge on the sector-format cell, naming 4Kn sector geometry.</summary>
    public bool Has4KFormatBadge => DeviceDetailsFormatter.ShowsFourKilobyteLbafBadge(Details);

    public bool IsLinkBelowCapability => DeviceDetailsFormatter.IsLinkBelowCapability(Details);

    /// <summary>True when details are loaded (not in loading state).</summary>
    public bool HasDetails => Details is { Availability: not DetailsAvailability.Unavailable };

    /// <summary>NVMe drives get dedicated health and capability widgets.</summary>
    public bool ShowsNvmeDetails => Details?.IsNvmeDevice == true;

    /// <summary>ATA/SATA/SAS drives carry IdentifyDevice data.</summary>
    public bool ShowsAtaDetails => AtaDetailsFormatter.ShowsAtaDetails(Details);

    /// <summary>True for device kinds that carry health and capability data.</summary>
    public bool ShowsHealthCards => ShowsNvmeDetails || ShowsAtaDetails;

    /// <summary>
    /// Health cards also hide while busy and when the bridge note takes their place, so only one of
    /// the two shows.
    /// </summary>
    public bool ShowsHealthSection => ShowsHealthCards && !ShowsBusyNote && !ShowsBridgeHealthNote;

    /// <summary>ATA attribute table; hidden while the drive is busy.</summary>
    public bool ShowsSmartSection => HasAnySmartAttributes && !ShowsBusyNote;

    /// <summary>FARM telemetry section; hidden while the drive is busy.</summary>
    public bool ShowsFarmSection => ShowsFarmCheck && !ShowsBusyNote;

    /// <summary>Firmware is part of the Identity column; shown for ATA drives with details in hand.</summary>
    public bool ShowsFirmware => (ShowsNvmeDetails || Details?.Ata is not null || ShowsUsbFlashDetails)
        && !IsBridgeBlockingCommands;

    /// <summary>Serial is part of the Identity column; shown when its widget shows.</summary>
    public bool ShowsSerial => HasSerial || !IsBridgeBlockingCommands;

    /// <summary>The Identity column shows whenever at least one of its rows would.</summary>
    public bool ShowsIdentityColumn => !IsEmptyAdapter && (ShowsSerial || ShowsFirmware);

    private bool IsBridgeBlockingCommands =>
        DeviceDetailsFormatter.ShowsBridgeBanner(Details);

    /// <summary>Capacities and card life for a USB flash card.</summary>
    public bool ShowsUsbFlashDetails => UsbDetailsFormatter.ShowsUsbFlashDetails(Details);

    /// <summary>True when USB identity or endpoint detail present.</summary>
    public bool ShowsUsbDetails => UsbDetailsFormatter.ShowsUsbDetailsSection(Details);

    public System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<CapabilityView>> UsbDetailColumns =>
        UsbDetailsFormatter.GetDetailColumns(Details);

    /// <summary>True when a controller or drive identify snapshot is on hand.</summary>
    public bool HasIdentifyData => Details?.NvmeIdentify is not null
        || Details?.AtaIdentify?.Length >= 512;

    /// <summary>
    /// The identify button stays visible while busy but disabled, so the layout does not jump when
    /// the operation ends.
    /// </summary>
    public bool ShowsIdentifyData => HasIdentifyData || AreDetailsStale;

    public bool CanShowIdentifyData => HasIdentifyData && !AreDetailsStale;

    public string IdentifyDataTooltip => CanShowIdentifyData
        ? CommonStrings.DriveDetails_ShowIdDataTooltip
        : CommonStrings.DriveDetails_BusyActionTooltip;

    public System.Collections.Generic.IReadOnlyList<CapabilityView> ControllerCapabilities =>
        DeviceDetailsFormatter.GetControllerCapabilities(Details);

    /// <summary>The NVMe Sanitize/Format set: the secure NVMe erase, shown as flags even before
    /// clicking through to the erase dialog — silence here read as "erase not supported at all".</summary>
    public System.Collections.Generic.IReadOnlyList<CapabilityView> EraseCapabilities =>
        DeviceDetailsFormatter.GetEraseCapabilities(Details);

    public bool HasCapabilities => DeviceDetailsFormatter.HasCapabilities(Details);

    /// <summary>Current model: Block Erase / Cryptographic Erase / Overwrite, and a bare
    /// value 0 enables none of the three.</summary>
    public bool HasNoSanitizeSupport => DeviceDetailsFormatter.HasNoSanitizeSupport(Details);

    /// <summary>
    /// NVMe drives without capabilities get exactly one of the bridge or unreadable notes, split on
    /// whether a bridge hides the drive.
    /// </summary>
    public bool ShowsBridgeErase => ShowsNvmeDetails && !HasCapabilities && DeviceDetailsFormatter.IsHiddenByBridge(Details);

    public bool ShowsUnreadableErase => ShowsNvmeDetails && !HasCapabilities && !DeviceDetailsFormatter.IsHiddenByBridge(Details);

    /// <summary>
    /// When the bridge note is shown, the NVMe capability columns give way to it.
    /// </summary>
    public bool ShowsNvmeCapabilityColumns => ShowsNvmeDetails && !ShowsBridgeErase;

    public System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<CapabilityView>>
        CapabilityColumns => ShowsUsbFlashDetails
            ? UsbDetailsFormatter.GetCapabilityColumns(Details)
            : AtaDetailsFormatter.GetCapabilityColumns(Details);

    /// <summary>
    /// NVMe capabilities have dedicated widgets, so these columns are only for other drives, and
    /// only when there is at least one column.
    /// </summary>
    public bool ShowsCapabilityColumns => !ShowsNvmeDetails && CapabilityColumns.Count > 0;

    /// <summary>Self-test log and secure-erase practicality live under Advanced diagnostics.</summary>
    public bool ShowsCapabilitiesSection =>
        ShowsNvmeDetails || (ShowsCapabilityColumns && !ShowsUsbFlashDetails);

    /// <summary>
    /// Self-tests are live-only: hidden for snapshots and while details are stale.
    /// </summary>
    public bool ShowsSelfTests => ViewedSnapshot == null && !AreDetailsStale && AtaDetailsFormatter.ShowsSelfTests(Details);

    /// <summary>Latest SMART self-test entries.</summary>
    public System.Collections.Generic.IReadOnlyList<SelfTestRowView> SelfTests => AtaDetailsFormatter.GetSelfTestRows(Details);

    /// <summary>A failed health read with the drive hidden behind a bridge — near-universal on Linux.</summary>
    public bool ShowsBridgeHealthNote => ShowsNvmeDetails && !HasHealth && DeviceDetailsFormatter.IsHiddenByBridge(Details);

    /// <summary>A failed health read that is not the bridge's doing — a genuine unreadable drive.</summary>
    public bool ShowsUnreadableHealthNote => ShowsNvmeDetails && !HasHealth && !DeviceDetailsFormatter.IsHiddenByBridge(Details);

    /// <summary>True when health log has been read.</summary>
    public bool HasHealth => Details?.Health != null;

    /// <summary>
    /// A stored verdict wins over a fresh evaluation so a snapshot shows the judgement it was saved
    /// with, even if the evaluation rules have changed since.
    /// </summary>
    private HealthAssessment HealthAssessment => SavedAssessment ?? DriveHealthEvaluator.Evaluate(Details);

    /// <summary>The verdict this snapshot was judged with, when it stored one.</summary>
    private SelmeZa.Domain.Entities.Health.HealthAssessment? SavedAssessment =>
        ViewedSnapshot?.Health?.ToAssessment();

    public string HealthVerdictText => DeviceDetailsFormatter.FormatHealthVerdict(HealthAssessment.Verdict);

    public bool IsHealthNeedsAttention => HealthAssessment.Verdict == DriveHealthVerdict.NeedsAttention;

    public bool IsHealthBad => HealthAssessment.Verdict == DriveHealthVerdict.Bad;

    public bool IsHealthUnknown => HealthAssessment.Verdict == DriveHealthVerdict.Unknown;

    /// <summary>
    /// When a SMART status row is already shown, the SmartFailing reason is dropped so the same
    /// failure is not listed twice.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<HealthReasonView> HealthReasons =>
        HealthReasonFormatter.Format(
            HasSmartStatus
                ? HealthAssessment.Reasons.Where(it => it.Code != SelmeZa.Domain.Entities.Health.HealthReasonCode.AtaSmartStatusFailed).ToList()
                : HealthAssessment.Reasons,
            Temperatures.UserScale);

    public bool HasHealthReasons => HealthReasons.Count > 0;

    public string HealthNoIssuesText => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_HealthNoIssues
        : CommonStrings.DriveDetails_AtaHealthNoIssues;

    public string HealthNoIssuesTooltip => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_HealthNoIssuesTooltip
        : CommonStrings.DriveDetails_AtaHealthNoIssuesTooltip;

    /// <summary>
    /// NVMe endurance comes from the health log, so the card needs it; ATA decides from its own
    /// attributes.
    /// </summary>
    public bool ShowsEnduranceCard => ShowsNvmeDetails
        ? HasHealth
        : AtaDetailsFormatter.ShowsEndurance(Details);

    public string EnduranceRemaining => ShowsNvmeDetails
        ? DeviceDetailsFormatter.FormatEnduranceRemaining(Details)
        : AtaDetailsFormatter.FormatEnduranceRemaining(Details);

    public string EnduranceUsed => ShowsNvmeDetails
        ? DeviceDetailsFormatter.FormatEnduranceUsed(Details)
        : AtaDetailsFormatter.FormatEnduranceUsed(Details);

    public System.Collections.Generic.IReadOnlyList<string> EnduranceDetails =>
        ShowsNvmeDetails
            ? DeviceDetailsFormatter.FormatEnduranceSinceFirstInspection(Details, FirstInspection)
            : [EnduranceUsed];

    /// <summary>
    /// The detail row shows only if at least one entry has text.
    /// </summary>
    public bool HasEnduranceDetails => EnduranceDetails.Any(it => it.HasText());

    public string? EnduranceDetailsTooltip => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_EnduranceSinceFirstInspectionTooltip
        : null;

    private SelmeZa.Domain.Entities.DB.Snapshots.DriveSnapshotEntity? FirstInspection
    {
        get
        {
            // Only reads with no failure qualify, so a failed read can never become the baseline.
            var snapshots = History.Items
                .Select(it => it.Snapshot)
                .Where(it => it.Failure == SelmeZa.Domain.Entities.Snapshots.DriveReadFailure.None)
                .ToList();

            var first = snapshots.MinBy(it => it.ReadAtUtc);

            // A baseline needs at least two successful reads and must not be the snapshot being
            // viewed; otherwise the since-first-inspection wear would compare a reading with
            // itself. For example, with three good reads and the oldest being viewed, this returns
            // null.
            return first != null && snapshots.Count >= 2 && first.Id != ViewedSnapshot?.Id
                ? first
                : null;
        }
    }

    public double EnduranceRemainingFraction => ShowsNvmeDetails
        ? DeviceDetailsFormatter.GetEnduranceRemainingFraction(Details)
        : AtaDetailsFormatter.GetEnduranceRemainingFraction(Details);

    private HealthState EnduranceState => ShowsNvmeDetails
        ? DeviceDetailsFormatter.GetEnduranceState(Details?.Health)
        : AtaDetailsFormatter.GetEnduranceState(Details);

    /// <summary>
    /// Wearing and attention map to the Warning and Critical states; any other state sets neither.
    /// </summary>
    public bool IsEnduranceWearing => EnduranceState == HealthState.Wearing;

    public bool IsEnduranceAttention => EnduranceState == HealthState.Attention;

    /// <summary>
    /// Only ATA reports which attribute the wear figure came from; NVMe leaves it empty so the
    /// source row hides.
    /// </summary>
    public string EnduranceSource => ShowsNvmeDetails
        ? string.Empty
        : AtaDetailsFormatter.FormatEnduranceSource(Details);

    public bool HasEnduranceSource => EnduranceSource.HasText();

    public string EnduranceTooltip => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_NvmeEnduranceTooltip
        : CommonStrings.DriveDetails_AtaEnduranceTooltip;

    public bool ShowsSurfaceCard => AtaDetailsFormatter.ShowsSurface(Details);

    public string Surface => AtaDetailsFormatter.FormatSurface(Details);

    public string SurfaceDetail => AtaDetailsFormatter.FormatSurfaceDetail(Details);

    public bool HasBadSectors => AtaDetailsFormatter.HasBadSectors(Details);

    /// <summary>True when a temperature value is available.</summary>
    public bool HasTemperature => ShowsNvmeDetails
        ? DeviceDetailsFormatter.HasTemperature(Details)
        : AtaDetailsFormatter.HasTemperature(Details);

    /// <summary>Current temperature with the thresholds on page as denominator
    /// (&quot;41 °C of max 70 °C&quot;), or the lowest absolute limit when that page needed the
    /// elevated one. Only truly absent reads as missing.</summary>
    public string Temperature => ShowsNvmeDetails
        ? DeviceDetailsFormatter.FormatTemperature(Details, Temperatures.UserScale)
        : AtaDetailsFormatter.FormatTemperature(Details, Temperatures.UserScale);

    /// <summary>True when the operating envelope is known, so the bar actually plots a scale.</summary>
    public bool ShowsTemperatureBar => ShowsNvmeDetails
        || AtaDetailsFormatter.GetMaxOperatingLimit(Details) != null;

    public double TemperatureFraction => ShowsNvmeDetails
        ? DeviceDetailsFormatter.GetTemperatureFraction(Details)
        : AtaDetailsFormatter.GetTemperatureFraction(Details);

    public double TemperatureWarningFraction => ShowsNvmeDetails
        ? DeviceDetailsFormatter.GetTemperatureWarningFraction(Details)
        : AtaDetailsFormatter.GetTemperatureWarningFraction(Details);

    public double TemperatureCriticalFraction => ShowsNvmeDetails
        ? DeviceDetailsFormatter.GetTemperatureCriticalFraction(Details)
        : AtaDetailsFormatter.GetTemperatureCriticalFraction(Details);

    public string TemperatureThresholds => ShowsNvmeDetails
        ? DeviceDetailsFormatter.FormatTemperatureThresholds(Details, Temperatures.UserScale)
        : AtaDetailsFormatter.FormatTemperatureLimit(Details, Temperatures.UserScale);

    /// <summary>Bar reads the sensor, not the thresholds on this page.</summary>
    public string TemperatureBarTooltip => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_TemperatureBarTooltip
        : CommonStrings.DriveDetails_AtaTemperatureBarTooltip;

    /// <summary>Thresholds describe the drive's own operating range, read from this page.</summary>
    public string TemperatureThresholdsTooltip => ShowsNvmeDetails
        ? CommonStrings.DriveDetails_TemperatureThresholdsTooltip
        : CommonStrings.DriveDetails_TemperatureLimitTooltip;

    /// <summary>
    /// Power-cycle temperatures are an ATA-only reading; NVMe leaves this empty so the row hides.
    /// </summary>
    public string TemperaturePowerCycle => ShowsNvmeDetails
        ? string.Empty
        : AtaDetailsFormatter.FormatPowerCycleTemperatures(Details, Temperatures.UserScale);

    public bool HasTemperaturePowerCycle => TemperaturePowerCycle.HasText();

    /// <summary>
    /// The note row follows the thresholds text, so an empty string or null hides it.
    /// </summary>
    public bool HasTemperatureNote => !string.IsNullOrEmpty(TemperatureThresholds);
}
