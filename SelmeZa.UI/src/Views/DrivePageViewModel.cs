/*
 * Holds the state behind a drive's info page as fields of a partial view model. That state covers
 * which device is shown, its live DeviceInfo and loaded DeviceDetails, and a saved snapshot that
 * can be previewed in place of the live row. It also covers operation counts, expander flags,
 * spin-up progress, and the drive note with its delayed save. Fields marked [ObservableProperty]
 * become generated properties named without the leading underscores, and their setters raise
 * PropertyChanged. Each NotifyPropertyChangedFor name is re-notified on every change of that
 * field, and each NotifyCanExecuteChangedFor command re-checks whether it can run, so computed
 * members stay in step with the fields they read.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{
  /// <summary>
  /// These four fields have no generated property, so assigning them raises no change notification
  /// by itself; any binding that depends on them refreshes only when some other property is
  /// notified.
  /// </summary>
  private int __DeviceCount;
  private int __DeviceGeneration;
  private ExtendedDeviceInfo __ExtendedDeviceInfo;
  private DeviceDetails __CurrentDetails;

  /// <summary>
  /// The snapshot being previewed in place of the live drive row,
  /// or null when viewing the live drive.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsViewingSnapshot))]
  [NotifyPropertyChangedFor(nameof(ShowsDeviceSwitcher))]
  [NotifyPropertyChangedFor(nameof(ViewedSnapshotRow))]
  [NotifyPropertyChangedFor(nameof(SnapshotTitle))]
  [NotifyPropertyChangedFor(nameof(SnapshotMetaText))]
  [NotifyPropertyChangedFor(nameof(SnapshotFailureText))]
  [NotifyCanExecuteChangedFor(nameof(OpenOlderSnapshotCommand))]
  [NotifyCanExecuteChangedFor(nameof(OpenNewerSnapshotCommand))]
  [NotifyPropertyChangedFor(nameof(EnduranceDetails))]
  [NotifyPropertyChangedFor(nameof(HasEnduranceDetails))]
  [NotifyPropertyChangedFor(nameof(ShowsBusyNote))]
  [NotifyPropertyChangedFor(nameof(ShowsHealthSection))]
  [NotifyPropertyChangedFor(nameof(ShowsSmartSection))]
  [NotifyPropertyChangedFor(nameof(ShowsFarmSection))]
  private DriveSnapshotEntity __ViewedSnapshot;

  /// <summary>
  /// Set while ViewedSnapshot is the newest saved snapshot of this
  /// drive; the strip then shows a "Back to current" affordance.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(SnapshotMetaText))]
  [NotifyPropertyChangedFor(nameof(ShowsBackToCurrent))]
  private bool __IsPreviewingLastSnapshot;

  /// <summary>
  /// How many line items changed against the previewed snapshot.
  /// Null while the comparison is still computing or when no comparison
  /// applies.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(HasChangedSince))]
  [NotifyPropertyChangedFor(nameof(HasNoChangesSince))]
  [NotifyPropertyChangedFor(nameof(ChangedSinceText))]
  private int? __ChangedSinceCount;

  /// <summary>
  /// The drive the info panel is showing.
  /// </summary>
  private DeviceId __DeviceId;

  /// <summary>
  /// Cancels the in-flight details load, so navigating to another drive
  /// doesn't leave a stale load finishing last.
  /// </summary>
  private CancellationTokenSource __DetailsCancellation;

  /// <summary>
  /// Online flag for whatever the header is describing (live row or
  /// viewed snapshot).
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(OnlineButtonText))]
  [NotifyPropertyChangedFor(nameof(ToggleDiskStateTooltip))]
  private bool __IsDeviceOnline;

  /// <summary>
  /// Removable media: its online button is a disk-state toggle.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(OnlineButtonText))]
  [NotifyPropertyChangedFor(nameof(ToggleDiskStateTooltip))]
  [NotifyPropertyChangedFor(nameof(ShowsOnlineState))]
  [NotifyPropertyChangedFor(nameof(ShowsToggleDiskState))]
  private bool __IsRemovableMedia;

  /// <summary>
  /// Set while the disk state is being toggled.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(OnlineButtonText))]
  [NotifyPropertyChangedFor(nameof(IsToggleDiskStateEnabled))]
  [NotifyPropertyChangedFor(nameof(ToggleDiskStateTooltip))]
  [NotifyPropertyChangedFor(nameof(ShowsOnlineState))]
  private bool __IsDeviceOnlineLoading;

  /// <summary>
  /// Setting DeviceInfo re-notifies every listed name in one step and makes UnlockCommand re-check
  /// whether it can run. A computed property that reads DeviceInfo but is missing from this list
  /// keeps showing its old value after the device changes, so a new dependent needs its own entry
  /// here. Names such as ShowsSerial, LinkConnection, ShowsSelfTests and ShowsBridgeBanner are also
  /// listed under Details, so they refresh when either the device or its loaded details change. The
  /// generated setter skips all notification when the new value equals the current one by
  /// EqualityComparer default, so reassigning the same instance after changing it inside refreshes
  /// nothing.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(CapacityRounded))]
  [NotifyPropertyChangedFor(nameof(CapacityBinary))]
  [NotifyPropertyChangedFor(nameof(CapacityBinaryTooltip))]
  [NotifyPropertyChangedFor(nameof(HasSerial))]
  [NotifyPropertyChangedFor(nameof(ShowsSerial))]
  [NotifyPropertyChangedFor(nameof(ShowsIdentityColumn))]
  [NotifyPropertyChangedFor(nameof(IsSerialMasked))]
  [NotifyPropertyChangedFor(nameof(SerialDecoy))]
  [NotifyPropertyChangedFor(nameof(FarmComparisonRows))]
  [NotifyPropertyChangedFor(nameof(IsEmulatorDevice))]
  [NotifyPropertyChangedFor(nameof(ShowsHistory))]
  [NotifyPropertyChangedFor(nameof(ShowsToggleDiskState))]
  [NotifyPropertyChangedFor(nameof(IsToggleDiskStateEnabled))]
  [NotifyPropertyChangedFor(nameof(ToggleDiskStateTooltip))]
  [NotifyPropertyChangedFor(nameof(ArePartitionsUnreadable))]
  [NotifyPropertyChangedFor(nameof(ShowsUnlock))]
  [NotifyPropertyChangedFor(nameof(IsFirmwareEraseRunning))]
  [NotifyPropertyChangedFor(nameof(AreDetailsStale))]
  [NotifyPropertyChangedFor(nameof(ShowsIdentifyData))]
  [NotifyPropertyChangedFor(nameof(CanShowIdentifyData))]
  [NotifyPropertyChangedFor(nameof(IdentifyDataTooltip))]
  [NotifyPropertyChangedFor(nameof(LinkConnection))]
  [NotifyPropertyChangedFor(nameof(PartitionsUnreadableText))]
  [NotifyPropertyChangedFor(nameof(ShowsProgressLink))]
  [NotifyPropertyChangedFor(nameof(ShowsErasedByCliNote))]
  [NotifyPropertyChangedFor(nameof(BusyNoteText))]
  [NotifyPropertyChangedFor(nameof(IsReadingFreedDrive))]
  [NotifyPropertyChangedFor(nameof(ShowsBusyNote))]
  [NotifyPropertyChangedFor(nameof(ShowsHealthSection))]
  [NotifyPropertyChangedFor(nameof(ShowsSmartSection))]
  [NotifyPropertyChangedFor(nameof(ShowsFarmSection))]
  [NotifyPropertyChangedFor(nameof(ShowsSelfTests))]
  [NotifyPropertyChangedFor(nameof(UnlockTooltip))]
  [NotifyPropertyChangedFor(nameof(IsEmptyAdapter))]
  [NotifyPropertyChangedFor(nameof(ShowsBridgeBanner))]
  [NotifyCanExecuteChangedFor(nameof(UnlockCommand))]
  private DeviceInfo __DeviceInfo;

  /// <summary>
  /// Cached "another process is erasing this drive" answer for the
  /// in-app banner.
  /// </summary>
  private bool __IsFirmwareEraseRunningInAnotherProcess;

  /// <summary>
  /// Plain field with no generated property. The name IsReadingFreedDrive is re-notified when
  /// DeviceInfo changes, not when this field is written, so writing it alone leaves that binding
  /// unchanged until the next DeviceInfo assignment.
  /// </summary>
  private bool __IsReadingFreedDrive;

  /// <summary>
  /// The four operation counts are 64-bit, and each generated property notifies only itself; no
  /// other name is re-notified when a count changes.
  /// </summary>
  [ObservableProperty]
  private long __BackupCount;

  [ObservableProperty]
  private long __RestoreCount;

  [ObservableProperty]
  private long __EraseCount;

  [ObservableProperty]
  private long __CloneCount;

  /// <summary>
  /// Assigning Details is the single step that refreshes the health, SMART, temperature, endurance,
  /// capability, link, namespace, USB and FARM bindings. For example, replacing null with a freshly
  /// loaded value re-notifies every listed name. The same assignment also re-notifies
  /// ShowsHealthSection, ShowsSmartSection and ShowsFarmSection, which ViewedSnapshot and
  /// DeviceInfo changes re-notify as well. Add a name here whenever a new computed property reads
  /// Details, or it goes stale. Equal values are skipped, so changing members inside the same
  /// DeviceDetails instance and assigning it again raises nothing.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(Firmware))]
  [NotifyPropertyChangedFor(nameof(LinkTooltip))]
  [NotifyPropertyChangedFor(nameof(NvmeRevisionTooltip))]
  [NotifyPropertyChangedFor(nameof(SectorFormatTooltip))]
  [NotifyPropertyChangedFor(nameof(NvmeRevision))]
  [NotifyPropertyChangedFor(nameof(SectorFormat))]
  [NotifyPropertyChangedFor(nameof(ErrorHistory))]
  [NotifyPropertyChangedFor(nameof(LinkConnection))]
  [NotifyPropertyChangedFor(nameof(LinkMaximum))]
  [NotifyPropertyChangedFor(nameof(LinkMaximumLabel))]
  [NotifyPropertyChangedFor(nameof(HasLinkMaximum))]
  [NotifyPropertyChangedFor(nameof(IsLinkAtCapability))]
  [NotifyPropertyChangedFor(nameof(Location))]
  [NotifyPropertyChangedFor(nameof(Has4KFormatBadge))]
  [NotifyPropertyChangedFor(nameof(IsLinkBelowCapability))]
  [NotifyPropertyChangedFor(nameof(HasDetails))]
  [NotifyPropertyChangedFor(nameof(ShowsNvmeDetails))]
  [NotifyPropertyChangedFor(nameof(HasIdentifyData))]
  [NotifyPropertyChangedFor(nameof(ShowsIdentifyData))]
  [NotifyPropertyChangedFor(nameof(CanShowIdentifyData))]
  [NotifyPropertyChangedFor(nameof(IdentifyDataTooltip))]
  [NotifyPropertyChangedFor(nameof(ShowsHealthSection))]
  [NotifyPropertyChangedFor(nameof(ShowsSmartSection))]
  [NotifyPropertyChangedFor(nameof(ShowsFarmSection))]
  [NotifyPropertyChangedFor(nameof(ControllerCapabilities))]
  [NotifyPropertyChangedFor(nameof(EraseCapabilities))]
  [NotifyPropertyChangedFor(nameof(HasCapabilities))]
  [NotifyPropertyChangedFor(nameof(HasNoSanitizeSupport))]
  [NotifyPropertyChangedFor(nameof(ShowsBridgeErase))]
  [NotifyPropertyChangedFor(nameof(ShowsNvmeCapabilityColumns))]
  [NotifyPropertyChangedFor(nameof(ShowsSerial))]
  [NotifyPropertyChangedFor(nameof(ShowsIdentityColumn))]
  [NotifyPropertyChangedFor(nameof(ShowsUnreadableErase))]
  [NotifyPropertyChangedFor(nameof(ShowsBridgeHealthNote))]
  [NotifyPropertyChangedFor(nameof(ShowsUnreadableHealthNote))]
  [NotifyPropertyChangedFor(nameof(HasHealth))]
  [NotifyPropertyChangedFor(nameof(HealthVerdictText))]
  [NotifyPropertyChangedFor(nameof(IsHealthNeedsAttention))]
  [NotifyPropertyChangedFor(nameof(IsHealthBad))]
  [NotifyPropertyChangedFor(nameof(IsHealthUnknown))]
  [NotifyPropertyChangedFor(nameof(HealthReasons))]
  [NotifyPropertyChangedFor(nameof(HasHealthReasons))]
  [NotifyPropertyChangedFor(nameof(EnduranceRemaining))]
  [NotifyPropertyChangedFor(nameof(EnduranceUsed))]
  [NotifyPropertyChangedFor(nameof(EnduranceDetails))]
  [NotifyPropertyChangedFor(nameof(HasEnduranceDetails))]
  [NotifyPropertyChangedFor(nameof(EnduranceRemainingFraction))]
  [NotifyPropertyChangedFor(nameof(IsEnduranceWearing))]
  [NotifyPropertyChangedFor(nameof(IsEnduranceAttention))]
  [NotifyPropertyChangedFor(nameof(HasTemperature))]
  [NotifyPropertyChangedFor(nameof(Temperature))]
  [NotifyPropertyChangedFor(nameof(TemperatureFraction))]
  [NotifyPropertyChangedFor(nameof(TemperatureWarningFraction))]
  [NotifyPropertyChangedFor(nameof(TemperatureCriticalFraction))]
  [NotifyPropertyChangedFor(nameof(TemperaturePowerCycle))]
  [NotifyPropertyChangedFor(nameof(HasTemperaturePowerCycle))]
  [NotifyPropertyChangedFor(nameof(TemperatureThresholds))]
  [NotifyPropertyChangedFor(nameof(TemperatureTimeAboveThreshold))]
  [NotifyPropertyChangedFor(nameof(HasTemperatureNote))]
  [NotifyPropertyChangedFor(nameof(HasTemperatureTimeNote))]
  [NotifyPropertyChangedFor(nameof(TemperatureTimeTooltip))]
  [NotifyPropertyChangedFor(nameof(SmartStatus))]
  [NotifyPropertyChangedFor(nameof(HasSmartStatus))]
  [NotifyPropertyChangedFor(nameof(IsSmartStatusFailed))]
  [NotifyPropertyChangedFor(nameof(SelfTest))]
  [NotifyPropertyChangedFor(nameof(HasSelfTest))]
  [NotifyPropertyChangedFor(nameof(SelfTestTooltip))]
  [NotifyPropertyChangedFor(nameof(IsSelfTestFailed))]
  [NotifyPropertyChangedFor(nameof(HasTimeAboveTemperatureThreshold))]
  [NotifyPropertyChangedFor(nameof(IsTemperatureWarm))]
  [NotifyPropertyChangedFor(nameof(IsTemperatureHot))]
  [NotifyPropertyChangedFor(nameof(HealthCounters))]
  [NotifyPropertyChangedFor(nameof(ShowsBridgeBanner))]
  [NotifyPropertyChangedFor(nameof(ShowsTimeoutNote))]
  [NotifyPropertyChangedFor(nameof(BridgeTitle))]
  [NotifyPropertyChangedFor(nameof(IsSerialFromBridge))]
  [NotifyPropertyChangedFor(nameof(ShowsNamespaces))]
  [NotifyPropertyChangedFor(nameof(AdvancedSummary))]
  [NotifyPropertyChangedFor(nameof(Namespaces))]
  [NotifyPropertyChangedFor(nameof(HasThinProvisioning))]
  [NotifyPropertyChangedFor(nameof(SmartAttributes))]
  [NotifyPropertyChangedFor(nameof(HasSmartAttributes))]
  [NotifyPropertyChangedFor(nameof(NvmeSmartAttributes))]
  [NotifyPropertyChangedFor(nameof(HasNvmeSmartAttributes))]
  [NotifyPropertyChangedFor(nameof(HasAnySmartAttributes))]
  [NotifyPropertyChangedFor(nameof(SmartTitle))]
  [NotifyPropertyChangedFor(nameof(ShowsAtaSmartTable))]
  [NotifyPropertyChangedFor(nameof(ShowsNvmeSmartTable))]
  [NotifyPropertyChangedFor(nameof(CapacityLimitTags))]
  [NotifyPropertyChangedFor(nameof(HasCapacityLimitTags))]
  [NotifyPropertyChangedFor(nameof(ShowsFarmCheck))]
  [NotifyPropertyChangedFor(nameof(IsFarmConsistent))]
  [NotifyPropertyChangedFor(nameof(FarmVerdict))]
  [NotifyPropertyChangedFor(nameof(FarmSummary))]
  [NotifyPropertyChangedFor(nameof(FarmComparisonRows))]
  [NotifyPropertyChangedFor(nameof(ShowsSpinUp))]
  [NotifyPropertyChangedFor(nameof(ShowsAtaDetails))]
  [NotifyPropertyChangedFor(nameof(ShowsHealthCards))]
  [NotifyPropertyChangedFor(nameof(ShowsFirmware))]
  [NotifyPropertyChangedFor(nameof(IsAwaitingDetails))]
  [NotifyPropertyChangedFor(nameof(HealthNoIssuesText))]
  [NotifyPropertyChangedFor(nameof(HealthNoIssuesTooltip))]
  [NotifyPropertyChangedFor(nameof(EnduranceDetailsTooltip))]
  [NotifyPropertyChangedFor(nameof(TemperatureBarTooltip))]
  [NotifyPropertyChangedFor(nameof(TemperatureThresholdsTooltip))]
  [NotifyPropertyChangedFor(nameof(ShowsEnduranceCard))]
  [NotifyPropertyChangedFor(nameof(EnduranceSource))]
  [NotifyPropertyChangedFor(nameof(HasEnduranceSource))]
  [NotifyPropertyChangedFor(nameof(EnduranceTooltip))]
  [NotifyPropertyChangedFor(nameof(ShowsSurfaceCard))]
  [NotifyPropertyChangedFor(nameof(Surface))]
  [NotifyPropertyChangedFor(nameof(SurfaceDetail))]
  [NotifyPropertyChangedFor(nameof(HasBadSectors))]
  [NotifyPropertyChangedFor(nameof(ShowsTemperatureBar))]
  [NotifyPropertyChangedFor(nameof(ShowsNvmeCounters))]
  [NotifyPropertyChangedFor(nameof(AtaCounterGroups))]
  [NotifyPropertyChangedFor(nameof(CapabilityColumns))]
  [NotifyPropertyChangedFor(nameof(ShowsCapabilityColumns))]
  [NotifyPropertyChangedFor(nameof(ShowsUsbFlashDetails))]
  [NotifyPropertyChangedFor(nameof(ShowsUsbDetails))]
  [NotifyPropertyChangedFor(nameof(UsbDetailColumns))]
  [NotifyPropertyChangedFor(nameof(SnapshotFailureText))]
  [NotifyPropertyChangedFor(nameof(ShowsCapabilitiesSection))]
  [NotifyPropertyChangedFor(nameof(ShowsSelfTests))]
  [NotifyPropertyChangedFor(nameof(SelfTests))]
  private DeviceDetails __Details;

  /// <summary>
  /// IsAwaitingDetails is re-notified both here and on every Details change, so it stays current
  /// whichever of the two is set first. It refreshes when loading starts, again when the details
  /// arrive, and again when loading ends.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsAwaitingDetails))]
  private bool __IsDetailsLoading;

  /// <summary>
  /// The advanced and erase expander flags have no dependents, so toggling them changes only their
  /// own binding.
  /// </summary>
  [ObservableProperty]
  private bool __IsAdvancedExpanded;

  [ObservableProperty]
  private bool __IsEraseExpanded;

  /// <summary>
  /// Toggling the SMART expander re-notifies ShowsAtaSmartTable and ShowsNvmeSmartTable, which
  /// Details changes also re-notify, so the two tables follow both the expander and the loaded
  /// data.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(ShowsAtaSmartTable))]
  [NotifyPropertyChangedFor(nameof(ShowsNvmeSmartTable))]
  private bool __IsSmartExpanded;

  /// <summary>
  /// The self-test, USB detail and FARM check expander flags each notify only their own property;
  /// no computed member listed in this class is tied to them.
  /// </summary>
  [ObservableProperty]
  private bool __IsSelfTestsExpanded;

  [ObservableProperty]
  private bool __IsUsbDetailsExpanded;

  [ObservableProperty]
  private bool __IsFarmCheckExpanded;

  /// <summary>
  /// Whether the info panel shows the drive's real serial instead of its
  /// decoy.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsSerialMasked))]
  [NotifyPropertyChangedFor(nameof(SerialToggleTooltip))]
  [NotifyPropertyChangedFor(nameof(FarmComparisonRows))]
  private bool __IsSerialVisible;

  /// <summary>
  /// ShowsSpinUp is re-notified both here and on Details changes, so it refreshes when either the
  /// spun-up flag or the loaded details change.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(ShowsSpinUp))]
  private bool __IsSpunUp;

  /// <summary>
  /// Each change re-notifies SpinUpText and makes SpinUpCommand re-query whether it can execute, so
  /// the command's text and enabled state follow a spin-up in progress without any manual refresh.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(SpinUpText))]
  [NotifyCanExecuteChangedFor(nameof(SpinUpCommand))]
  private bool __IsSpinningUp;

  /// <summary>
  /// The failure flag notifies only its own property; no other name in this class is re-notified
  /// when it changes.
  /// </summary>
  [ObservableProperty]
  private bool __IsSpinUpFailed;

  /// <summary>
  /// The device the note currently loaded/being edited was made for.
  /// </summary>
  private DeviceInfo __NoteDevice;

  /// <summary>
  /// The pending auto-save after a delay, while the user is typing.
  /// </summary>
  private CancellationTokenSource __NoteSaveDelay;

  /// <summary>
  /// Set while an already-saved note is copied into NoteText, so that
  /// doesn't count as a fresh unsaved edit.
  /// </summary>
  private bool __IsLoadingNote;

  /// <summary>
  /// The note attached to the drive.
  /// </summary>
  [ObservableProperty]
  private string __NoteText;
}
