/*
 * Drives a pair of device lists, source and target, made of DeviceBox controls, and keeps at most
 * one selected box in each list. Selecting a drive on one side disables that drive's box on the
 * other side. Load configures both lists, subscribes to device collection changes, caches the
 * per-role restriction flags and listens to the lock service, and Unload undoes this. Device
 * additions and removals from the base class become box creation and removal posted to the UI
 * thread. Handlers wired in FillCommonBoxFields are detached again in ClearBox. LostSelection lets
 * a selected drive that left the list be reselected when a new box for it arrives.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Process;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Controls.DeviceBox;
using SelmeZa.UI.Controls.Flyout;
using SelmeZa.UI.Services;
using SelmeZa.UI.Styles.Theme;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Controls;

public partial class SourceTargetSelectionViewModel : ViewModelBase
{
	#region Fields

	/// <summary>
	/// Lock and erase state come from the first two services, and the lock service's OnStateChanged
	/// is subscribed in Load. Per-device restriction flags are read from and written to the DB
	/// context.
	/// </summary>
	private readonly IDeviceLockService __DeviceLockService;
	private readonly IFirmwareErasingDrives __FirmwareErasingDrives;
	private readonly DBProcessContext __DBProcessContext;
	private readonly AtaUnlockDialog __AtaUnlockDialog;

	/// <summary>
	/// Maps device id with "IsManuallyDisabled" flag. Tuple Item1 determines IsManuallyDisabled state as a Source, Item2 as a Target.
	/// </summary>
	private readonly ConcurrentDictionary<DeviceId, (bool, bool)> __ManuallyDisabled = [];

	/// <summary>
	/// When non-null, the source list is hidden, and source boxes are neither created nor updated
	/// for added, removed or lock-changed devices.
	/// </summary>
	[ObservableProperty]
	private Control? __CustomSource;

	[ObservableProperty]
	private Control? __CustomTarget;

	/// <summary>
	/// Combined with CustomSource to decide both source list visibility and whether source boxes
	/// are built at all.
	/// </summary>
	[ObservableProperty]
	private bool __ShowSource = true;

	/// <summary>
	/// The currently selected source box. OnSelectionChanged writes the backing field through a
	/// ref, which bypasses the generated setter, so that path raises SourceChanged itself.
	/// </summary>
	[ObservableProperty]
	private DeviceBox.DeviceBox? __Source;

	[ObservableProperty]
	private DeviceBox.DeviceBox? __Target;

	/// <summary>
	/// The box in each list that is disabled because the same drive is selected in the opposite
	/// list. At most one per list is tracked, and it is re-enabled before another is disabled.
	/// </summary>
	private DeviceBox.DeviceBox? __DisabledSource;
	private DeviceBox.DeviceBox? __DisabledTarget;

	/// <summary>
	/// Pending reselection state for a selected source or target drive that was removed.
	/// </summary>
	private readonly LostSelection __LostSource = new();
	private readonly LostSelection __LostTarget = new();

	#endregion

	#region Properties

	public DeviceListViewModel SourceViewModel { get; }

	public DeviceListViewModel TargetViewModel { get; }

	/// <summary>
	/// Write-only and forwarded, so the text lives only in the target list.
	/// </summary>
	public string? NoTargetsExplanation { set => TargetViewModel.NoTargetsExplanation = value; }

	/// <summary>
	/// When true, every removal of a selected drive is remembered until a user choice clears it.
	/// When false, only a momentary removal is remembered, and it is forgotten after the next batch
	/// of added boxes.
	/// </summary>
	public bool ShouldReselectReturningDrive { get; set; }

	public delegate void SourceChangedDelegate(DeviceBox.DeviceBox? oldValue, DeviceBox.DeviceBox? newValue);

	#endregion

	#region Events

	public event SourceChangedDelegate? SourceChanged;
	public event SourceChangedDelegate? TargetChanged;

	#endregion

	#region Constructor

	public SourceTargetSelectionViewModel(IDeviceLockService deviceLockService, IFirmwareErasingDrives firmwareErasingDrives,
		DBProcessContext dbProcessContext, DeviceListViewModel sourceViewModel, DeviceListViewModel targetViewModel, AtaUnlockDialog ataUnlockDialog)
	{
		__DeviceLockService = deviceLockService;
		__FirmwareErasingDrives = firmwareErasingDrives;
		__AtaUnlockDialog = ataUnlockDialog;
		__DBProcessContext = dbProcessContext;
		SourceViewModel = sourceViewModel;
		TargetViewModel = targetViewModel;
	}

	#endregion

	#region API

	/// <summary>
	/// The lists are configured before subscribing, and the restriction flags are cached for
	/// devices already present so boxes built later read correct values.
	/// </summary>
	public void Load()
	{
		InitializeDeviceLists();
		SubscribeToDeviceCollectionChanges();
		FindDisabledDevices();

		__DeviceLockService.OnStateChanged += OnLockStateChanged;
	}

	/// <summary>
	/// Each box's handlers are detached via ClearBox before the lists are emptied, and pending
	/// reselections are dropped.
	/// </summary>
	public void Unload()
	{
		UnsubscribeFromDeviceCollectionChanges();

		ClearDeviceBoxes(SourceViewModel?.DeviceBoxes);
		ClearDeviceBoxes(TargetViewModel?.DeviceBoxes);

		__LostSource.Clear();
		__LostTarget.Clear();

		__DeviceLockService.OnStateChanged -= OnLockStateChanged;
	}

	#endregion

	#region Property change handlers

	/// <summary>
	/// The source list is visible only with no custom source and ShowSource true.
	/// </summary>
	partial void OnCustomSourceChanged(Control? value)
	{
		SourceViewModel.IsVisible = value is null && ShowSource;
	}

	partial void OnCustomTargetChanged(Control? value)
	{
		TargetViewModel.IsVisible = value is null;
	}

	partial void OnShowSourceChanged(bool value)
	{
		// Uses the non-short-circuit & on two bools, which gives the same result as &&.
		SourceViewModel.IsVisible = CustomSource is null & value;
	}

	partial void OnSourceChanged(DeviceBox.DeviceBox? oldValue, DeviceBox.DeviceBox? newValue)
	{
		SourceChanged?.Invoke(oldValue, newValue);
	}

	partial void OnTargetChanged(DeviceBox.DeviceBox? oldValue, DeviceBox.DeviceBox? newValue)
	{
		TargetChanged?.Invoke(oldValue, newValue);
	}

	#endregion

	#region Abstract implementation

	/// <summary>
	/// CustomBoxHandling tells the lists that this class builds and adds the boxes itself, and both
	/// lists are fixed to one column.
	/// </summary>
	private void InitializeDeviceLists()
	{
		SourceViewModel.CustomBoxHandling = true;
		SourceViewModel.ColumnsNumber = 1;
		SourceViewModel.IsColumnNumberModifiable = false;
		TargetViewModel.CustomBoxHandling = true;
		TargetViewModel.ColumnsNumber = 1;
		TargetViewModel.IsColumnNumberModifiable = false;
	}

	private void FindDisabledDevices()
	{
		foreach (DeviceInfo? device in Devices.Keys) SetManuallyDisabledInfo(device);
	}

	/// <summary>
	/// Flags are cached before AddBoxes, because the creation data reads them from
	/// __ManuallyDisabled.
	/// </summary>
	protected override void OnDevicesAdded(IEnumerable<DeviceInfo> addedDevices)
	{
		HandleNoTargetExplanation();
		foreach (DeviceInfo device in addedDevices) SetManuallyDisabledInfo(device);
		AddBoxes(addedDevices);
	}

	protected override void OnDevicesRemoved(IEnumerable<DeviceInfo> removedDevices)
	{
		HandleNoTargetExplanation();
		// The explanation shows only when exactly one device remains and it is the boot drive. For
		// example, one boot drive left gives true, while two drives give false.
		if (CustomTarget is null) TargetViewModel.ShowNoTargetsExplanation = Devices.Count == 1 && Devices.First().Key.IsBoot;
		// Removed devices drop their cached restriction flags, so a returning device reads them
		// afresh in OnDevicesAdded.
		foreach (DeviceInfo device in removedDevices) __ManuallyDisabled.Remove(device.ToDeviceId(), out _);
		RemoveBoxes(removedDevices);
	}

	/// <summary>
	/// Boxes are matched by SystemId, and only the first match per list is updated. A list with a
	/// custom control, or a hidden source list, is skipped.
	/// </summary>
	protected override void OnLockStatesChanged(IReadOnlyList<DeviceInfo> relevantDevices)
	{
		PostInUIThread(() =>
		{
			for (int i = 0; i < relevantDevices.Count; i++)
			{
				string relevantDeviceSystemId = relevantDevices[i].SystemId;
				LockState lockState = relevantDevices[i].LockState;

				if (CustomSource is null && ShowSource)
				{
					DeviceBox.DeviceBox? sourceBox = SourceViewModel.DeviceBoxes.FirstOrDefault(it => it.DeviceInfo.SystemId == relevantDeviceSystemId);

					if (sourceBox is not null) sourceBox.LockState = lockState;
				}

				if (CustomTarget is null)
				{
					DeviceBox.DeviceBox? targetBox = TargetViewModel.DeviceBoxes.FirstOrDefault(it => it.DeviceInfo.SystemId == relevantDeviceSystemId);

					if (targetBox is not null) targetBox.LockState = lockState;
				}
			}
		});
	}

	/// <summary>
	/// Each added device yields at most one source box and one target box, depending on which lists
	/// are shown.
	/// </summary>
	private void AddBoxes(IEnumerable<DeviceInfo>? addedDevices)
	{
		if (addedDevices is null) return;

		PostInUIThread(() =>
		{
			foreach (DeviceInfo device in addedDevices)
			{
				if (CustomSource is null && ShowSource) CreateAndAddBox(SourceBoxCreationData(device));
				if (CustomTarget is null) CreateAndAddBox(TargetBoxCreationData(device));
			}

			// Without reselection of returning drives, a pending loss
			// must not leak into a later add.
			if (!ShouldReselectReturningDrive)
			{
				__LostSource.Clear();
				__LostTarget.Clear();
			}
		});
	}

	private void RemoveBoxes(IEnumerable<DeviceInfo>? removedDevices)
	{
		if (removedDevices is null) return;

		// Snapshot who is still present before posting, so the closure
		// can classify the loss.
		HashSet<string> returningSystemIds = Devices.Keys.Select(static it => it.SystemId).ToHashSet();

		PostInUIThread(() =>
		{
			foreach (DeviceInfo device in removedDevices)
			{
				// The lost selection is recorded before RemoveBox, because ClearBox sets Source to
				// null once the selected box is removed.
				if (CustomSource is null)
				{
					if (Source is not null && __DeviceInfoComparer.Equals(Source.DeviceInfo, device))
						RememberLost(__LostSource, device, returningSystemIds);
					// ClearBox is passed as the cleanup for matching boxes, so their handlers and
					// flyout are released.
					SourceViewModel.RemoveBox(box => __DeviceInfoComparer.Equals(box.DeviceInfo, device), ClearBox);
				}

				if (CustomTarget is null)
				{
					if (Target is not null && __DeviceInfoComparer.Equals(Target.DeviceInfo, device))
						RememberLost(__LostTarget, device, returningSystemIds);
					TargetViewModel.RemoveBox(box => __DeviceInfoComparer.Equals(box.DeviceInfo, device), ClearBox);
				}
			}
		});
	}

	/// <summary>
	/// With <see cref="ShouldReselectReturningDrive"/> every loss of a selected
	/// device is remembered; otherwise only the system id of a device that is
	/// still present in the list (a momentary removal) is remembered.
	/// </summary>
	private void RememberLost(LostSelection lost, DeviceInfo device, HashSet<string> returningSystemIds)
	{
		// For example, with the flag false, a removed selected drive "X" whose SystemId is still
		// in the snapshot is remembered by system id. If "X" is gone from the snapshot, nothing is
		// remembered.
		if (ShouldReselectReturningDrive)
		{
			lost.Remember(device);
			return;
		}

		if (returningSystemIds.Contains(device.SystemId)) lost.RememberSystemId(device);
	}

	/// <summary>
	/// Each box is detached through ClearBox before the collection itself is emptied.
	/// </summary>
	private void ClearDeviceBoxes(ICollection<DeviceBox.DeviceBox>? boxes)
	{
		if (boxes is null || !boxes.Any()) return;

		foreach (DeviceBox.DeviceBox box in boxes) ClearBox(box);
		boxes.Clear();
	}

	private void HandleNoTargetExplanation()
	{
		if (CustomTarget is null) TargetViewModel.ShowNoTargetsExplanation = Devices.Count == 1 && Devices.First().Key.IsBoot;
	}

	/// <summary>
	/// The box is only constructed here. Handler wiring, selection and insertion into a list happen
	/// in PostCreationActions.
	/// </summary>
	private static void CreateAndAddBox(BoxCreationData data)
	{
		DeviceBox.DeviceBox box = new(isChangeable: true)
		{
			Margin = new Thickness(4),
			DeviceInfo = data.DeviceInfo,
			DeviceSelection = data.Selection,
			LockState = data.LockState,
			IsManuallyDisabled = data.IsManuallyDisabled,
			IsDisabled = data.IsDisabled,
			IsAtaLocked = data.IsAtaLocked,
			DeviceFlyout = new CustomFlyout(),
			IconState = DeviceBoxIconState.Filled,
		};

		data.PostCreationActions(box);
	}

	/// <summary>
	/// The restriction flag uses Item1 of the cache, which is false when the device is not cached.
	/// The box starts disabled when its drive is the one tracked as disabled in the source list.
	/// </summary>
	private BoxCreationData SourceBoxCreationData(DeviceInfo device)
	{
		return new BoxCreationData
		{
			DeviceInfo = device,
			Selection = DeviceSelection.Source,
			LockState = IsLocked(device),
			IsManuallyDisabled = __ManuallyDisabled.GetValueOrDefault(device.ToDeviceId()).Item1,
			IsDisabled = device.SystemId == __DisabledSource?.DeviceInfo.SystemId,
			IsAtaLocked = device.SecurityLock == SecurityLock.Ata,
			PostCreationActions = box =>
			{
				// The handler is attached before IsSelected is set below. In the else branch only
				// IsSelected is set, leaving Source to be assigned by OnSourceSelectionChanged.
				box.IsSelectedChanged += OnSourceSelectionChanged;

				// A new box for the drive that is already Source, matched by SystemId, replaces
				// the old box as Source and has its in-use state cleared.
				if (box.DeviceInfo.SystemId == Source?.DeviceInfo.SystemId)
				{
					box.IsSelected = true;
					Source = box;
					ClearInUse(Source);
				}
				else if (Source is null && __LostSource.Matches(box.DeviceInfo) && !box.IsUnselectable)
				{
					// Auto-reselection applies only when nothing is selected, the drive matches
					// the lost selection and the box can be selected.
					box.IsSelected = true;
				}

				FillCommonBoxFields(box, isSource: true);
				SourceViewModel.AddBox(box, Devices);
			},
		};
	}

	/// <summary>
	/// Restriction uses Item2 of the cache. Boot drives are always disabled as targets.
	/// </summary>
	private BoxCreationData TargetBoxCreationData(DeviceInfo device)
	{
		return new BoxCreationData
		{
			DeviceInfo = device,
			Selection = DeviceSelection.Target,
			LockState = IsLocked(device),
			IsManuallyDisabled = __ManuallyDisabled.GetValueOrDefault(device.ToDeviceId()).Item2,
			IsDisabled = device.SystemId == __DisabledTarget?.DeviceInfo.SystemId || device.IsBoot,
			IsAtaLocked = device.SecurityLock == SecurityLock.Ata,
			PostCreationActions = box =>
			{
				// Mirrors the source path, including the reselection of a remembered lost target.
				box.IsSelectedChanged += OnTargetSelectionChanged;

				if (box.DeviceInfo.SystemId == Target?.DeviceInfo.SystemId)
				{
					box.IsSelected = true;
					Target = box;
					ClearInUse(Target);
				}
				else if (Target is null && __LostTarget.Matches(box.DeviceInfo) && !box.IsUnselectable)
				{
					box.IsSelected = true;
				}

				// A returning drive reselected as Source above found no box here to disable yet.
				if (!box.DeviceInfo.IsBoot && box.DeviceInfo.SystemId == Source?.DeviceInfo.SystemId)
				{
					box.IsDisabled = true;
					__DisabledTarget = box;
				}

				FillCommonBoxFields(box, isSource: false);
				TargetViewModel.AddBox(box, Devices);
			},
		};
	}

	/// <summary>
	/// Every handler added here has a matching removal in ClearBox. The single flyout item toggles
	/// the restriction for this box's role, source or target.
	/// </summary>
	private void FillCommonBoxFields(DeviceBox.DeviceBox box, bool isSource)
	{
		box.PointerPressed += BoxClicked;
		box.PropertyChanged += OnBoxPropertyChanged;
		box.UnlockClick += OnUnlockClick;
		box.DeviceFlyout!.Content = new DeviceFlyoutContent
		{
			Items =
			[
				new DeviceFlyoutItem(box, passedBox => HandleDisableDeviceBox(passedBox, isSource)) { TextValue = GetFlyoutText(box) },
			],
		};

		ApplySpecialInformation(box);
		AttachTooltipContent(box);
	}

	private void RedefineTooltipContent(DeviceBox.DeviceBox box)
	{
		ClearTooltipContent(box);
		AttachTooltipContent(box);
	}

	/// <summary>
	/// The checks run in priority order: disabled boot drive, manual restriction, in use (own
	/// process or another instance), ATA lock, and selection in the opposite list. The first match
	/// wins, and no match clears the tooltip.
	/// </summary>
	private void AttachTooltipContent(DeviceBox.DeviceBox box)
	{
		if (box.DeviceInfo.IsBoot && box.IsDisabled)
		{
			box.TooltipContent = Str.Get("BootDevice_CannotBeErased");
			return;
		}

		if (box.IsManuallyDisabled)
		{
			box.TooltipContent = Str.Get("DeviceBox_Tooltip_ManuallyDisabled");
			return;
		}

		if (box.IsInUse)
		{
			if (box.LockState == LockState.InProcessLock)
			{
				box.TooltipContent = Str.Get("DeviceBox_Tooltip_InUse");
				return;
			}
			box.TooltipContent = Str.Get("DeviceBox_Tooltip_InUseByAnotherInstance");
			return;
		}

		if (box.IsAtaLocked)
		{
			box.TooltipContent = Str.Get("DeviceBox_Tooltip_AtaLocked");
			return;
		}

		if (box.IsDisabled)
		{
			box.TooltipContent = Str.Get("DeviceBox_Tooltip_SelectedInOppositeList");
			return;
		}

		box.TooltipContent = null;
	}

	/// <summary>
	/// In-use takes precedence over boot. The text colour comes from the theme resource for the
	/// current theme variant.
	/// </summary>
	private void ApplySpecialInformation(DeviceBox.DeviceBox box)
	{
		if (box.IsInUse)
		{
			MoonAvaloniaTheme.Current.TryGetResource("DeviceBoxIconTextColor", Application.Current?.ActualThemeVariant, out object textColor);

			box.SpecialInformation = Str.Get("DeviceBox_SpecialInfo_INUSE");
			box.SpecialInformationColor = Brush.Parse(textColor.ToString());
		}
		else if (box.DeviceInfo.IsBoot)
		{
			MoonAvaloniaTheme.Current.TryGetResource("DeviceBoxIconTextColor", Application.Current?.ActualThemeVariant, out object textColor);

			box.SpecialInformation = Str.Get("DeviceBox_SpecialInfo_BOOT");
			box.SpecialInformationColor = Brush.Parse(textColor.ToString());
		}
		else
		{
			box.SpecialInformation = null;
		}
	}

	private static void ClearTooltipContent(DeviceBox.DeviceBox box)
	{
		box.TooltipContent = null;
	}

	/// <summary>
	/// Role-specific unsubscription jumps via goto case into the shared cleanup. A selection value
	/// other than the three listed throws.
	/// </summary>
	private void ClearBox(DeviceBox.DeviceBox box)
	{
		box.PropertyChanged -= OnBoxPropertyChanged;

		box.PointerPressed -= BoxClicked;
		box.UnlockClick -= OnUnlockClick;

		switch (box.DeviceSelection)
		{
			case DeviceSelection.Source:
				box.IsSelectedChanged -= OnSourceSelectionChanged;
				goto case DeviceSelection.None;
			case DeviceSelection.Target:
				box.IsSelectedChanged -= OnTargetSelectionChanged;
				goto case DeviceSelection.None;
			case DeviceSelection.None:
				if (box.DeviceFlyout is not null)
				{
					if (box.DeviceFlyout.Content is ItemsControl itemsControl) itemsControl.Items.Clear();

					box.DeviceFlyout.Content = null;
					box.DeviceFlyout = null;
				}

				// Clears Source or Target when they reference this box, and drops disabled-box
				// references so a removed box is not re-enabled later.
				UnselectIfClickedSource(box);
				UnselectIfClickedTarget(box);
				if (ReferenceEquals(__DisabledSource, box)) __DisabledSource = null;
				if (ReferenceEquals(__DisabledTarget, box)) __DisabledTarget = null;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Only IsInUse changes refresh the badge and tooltip, and other properties are ignored.
	/// </summary>
	private void OnBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property != DeviceBox.DeviceBox.IsInUseProperty) return;
		if (sender is not DeviceBox.DeviceBox passedBox) return;

		ApplySpecialInformation(passedBox);
		RedefineTooltipContent(passedBox);

		passedBox.InvalidateVisual();
	}

	/// <summary>
	/// "Unlock" click on an ATA-locked device box.
	/// </summary>
	private async void OnUnlockClick(object? sender, RoutedEventArgs args)
	{
		if (sender is not DeviceBox.DeviceBox box) return;

		__Logger.LogInformation("ATA UNLOCK: requested for {Model}", box.DeviceInfo.Model);

		// Resolved before the dialog is shown.
		TopLevel? topLevel = TopLevel.GetTopLevel(box);

		try
		{
			// A true result means the unlock succeeded, after which the lock badge fades on every
			// box of that drive.
			if (await __AtaUnlockDialog.Show(box.DeviceInfo))
			{
				FadeOutAtaLock(box.DeviceInfo);
				topLevel?.Focus();
			}
		}
		catch (Exception e)
		{
			__Logger.LogError(e, "ATA UNLOCK: error on {Model}", box.DeviceInfo.Model);
		}
	}

	private void FadeOutAtaLock(DeviceInfo deviceInfo)
	{
		// After unlock the stale lock badge must go on every box of the drive.
		foreach (DeviceBox.DeviceBox box in (SourceViewModel?.DeviceBoxes ?? []).Concat(TargetViewModel?.DeviceBoxes ?? [])
			.Where(it => it.IsAtaLocked && it.DeviceInfo.SystemId == deviceInfo.SystemId))
		{
			// Boxes are matched by SystemId across both lists, and only those still showing the
			// ATA lock are faded.
			box.FadeOutAtaLock();
		}
	}

	/// <summary>
	/// A disabled boot box ignores all clicks. Left button toggles selection, and right button
	/// toggles the flyout.
	/// </summary>
	private static void BoxClicked(object? sender, PointerPressedEventArgs args)
	{
		if (sender is not DeviceBox.DeviceBox box) return;
		if (box is { DeviceInfo.IsBoot: true, IsDisabled: true }) return;

		PointerPoint point = args.GetCurrentPoint(box);

		if (point.Properties.IsLeftButtonPressed)
		{
			HandleLeftButtonClick(box);
			return;
		}

		if (point.Properties.IsRightButtonPressed) HandleRightButtonClick(box);
	}

	private static void HandleLeftButtonClick(DeviceBox.DeviceBox box)
	{
		if (box.IsUnselectable) return;

		box.Toggle();
	}

	/// <summary>
	/// The flyout never opens for an in-use box, and a second right-click closes an open one.
	/// </summary>
	private static void HandleRightButtonClick(DeviceBox.DeviceBox box)
	{
		CustomFlyout flyout = box.DeviceFlyout!;

		if (!flyout.IsOpen)
		{
			if (!box.IsInUse) flyout.ShowAt(box, true);
		}
		else
		{
			flyout.Hide();
		}
	}

	/// <summary>
	/// The box is deselected and Source or Target is cleared if it was this box. The persisted flag
	/// is then flipped, and the tooltip and flyout text are refreshed to match.
	/// </summary>
	private void HandleDisableDeviceBox(DeviceBox.DeviceBox box, bool isSource)
	{
		box.IsSelected = false;

		if (isSource) UnselectIfClickedSource(box);
		else UnselectIfClickedTarget(box);

		InvertManuallyDisabled(box, isSource);
		RedefineTooltipContent(box);

		if (box.DeviceFlyout!.Content is not DeviceFlyoutContent flyoutContent) return;
		if (flyoutContent.Items is { Count: > 0 }) flyoutContent.Items[0].TextValue = GetFlyoutText(box);
	}

	/// <summary>
	/// Inverts inner "IsManuallyDisabled" flag.
	/// </summary>
	private void InvertManuallyDisabled(DeviceBox.DeviceBox box, bool isSource)
	{
		// The entity is fetched or created by DeviceId, the flag for this role is inverted and
		// mirrored onto the box, and then the entity is written back.
		DeviceEntity deviceEntity = __DBProcessContext.GetOrCreateDeviceEntity(box.DeviceInfo.ToDeviceId());

		if (isSource)
		{
			deviceEntity.RestrictedAsSource = !deviceEntity.RestrictedAsSource;
			box.IsManuallyDisabled = deviceEntity.RestrictedAsSource;
		}
		else
		{
			deviceEntity.RestrictedAsTarget = !deviceEntity.RestrictedAsTarget;
			box.IsManuallyDisabled = deviceEntity.RestrictedAsTarget;
		}

		__DBProcessContext.UpdateDataSource(deviceEntity);
	}

	private (bool isSource, bool isTarget) IsDeviceManuallyDisabled(DeviceId deviceId)
	{
		return __DBProcessContext.GetIsManuallyDisabled(deviceId);
	}

	/// <summary>
	/// The cache holds (restricted as source, restricted as target) for each DeviceId, overwriting
	/// any earlier entry.
	/// </summary>
	private void SetManuallyDisabledInfo(DeviceInfo device)
	{
		DeviceId deviceId = device.ToDeviceId();
		(bool isSource, bool isTarget) = IsDeviceManuallyDisabled(deviceId);

		__ManuallyDisabled[deviceId] = (isSource, isTarget);
	}

	private void OnSourceSelectionChanged(object? sender, RoutedEventArgs args)
	{
		if (sender is not DeviceBox.DeviceBox box) return;

		// Runs before OnSelectionChanged, so it still sees the previous Source.
		ForgetLostOnUserChoice(__LostSource, box, Source);

		// Fields are passed by ref so the shared logic updates Source and the disabled box of the
		// opposite list, the target list here.
		OnSelectionChanged(box, ref __Source, SourceChanged, TargetViewModel!.DeviceBoxes, ref __DisabledTarget);
	}

	private void OnTargetSelectionChanged(object? sender, RoutedEventArgs args)
	{
		if (sender is not DeviceBox.DeviceBox box) return;

		ForgetLostOnUserChoice(__LostTarget, box, Target);

		OnSelectionChanged(box, ref __Target, TargetChanged, SourceViewModel!.DeviceBoxes, ref __DisabledSource);
	}

	/// <summary>
	/// A user choice wins over the pending re-selection: a different selection
	/// always cancels it, and so does explicitly deselecting the very box that
	/// was selected.
	/// </summary>
	private static void ForgetLostOnUserChoice(LostSelection lost, DeviceBox.DeviceBox box, DeviceBox.DeviceBox? current)
	{
		// Example: the lost selection holds system id "A". If the user selects "B", the selection
		// differs and is cleared. If box "A" is auto-reselected, it matches and the entry is kept.
		bool isDifferentSelection = box.IsSelected is true && !lost.Matches(box.DeviceInfo);
		bool isDeselectionBySelf = box.IsSelected is false && ReferenceEquals(box, current);

		if (isDifferentSelection || isDeselectionBySelf) lost.Clear();
	}

	/// <summary>
	/// A null IsSelected is ignored. Deselecting a box that is not the current one returns early,
	/// which is also what happens when the previous box is deselected at the end. Selecting
	/// disables the opposite box, sets the field and notifies before the previous box is
	/// deselected.
	/// </summary>
	private void OnSelectionChanged(DeviceBox.DeviceBox senderBox, ref DeviceBox.DeviceBox? boxToChange, SourceChangedDelegate? changeNotifier,
		IEnumerable<DeviceBox.DeviceBox> oppositeList, ref DeviceBox.DeviceBox? oppositeDisabledBox)
	{
		if (senderBox.IsSelected is null) return;

		DeviceBox.DeviceBox? old = boxToChange;
		string thisSystemId = senderBox.DeviceInfo.SystemId;

		if (senderBox.IsSelected.Value)
		{
			DisableBoxInOppositeList(oppositeList, ref oppositeDisabledBox, thisSystemId);
			boxToChange = senderBox;
		}
		else
		{
			if (!ReferenceEquals(old, senderBox)) return;

			EnableBoxInOppositeList(ref oppositeDisabledBox);
			boxToChange = null;
		}

		changeNotifier?.Invoke(old, boxToChange);

		if (old is not null && !ReferenceEquals(old, senderBox)) old.IsSelected = false;
	}

	/// <summary>
	/// Example: selecting source drive "X" re-enables the target box disabled earlier, then
	/// disables the first target box whose SystemId is "X", unless that box is the boot drive.
	/// </summary>
	private void DisableBoxInOppositeList(IEnumerable<DeviceBox.DeviceBox> oppositeList, ref DeviceBox.DeviceBox? oppositeDisabledBox, string thisSystemId)
	{
		// Restore the previously disabled box first
		if (oppositeDisabledBox is not null)
		{
			oppositeDisabledBox.IsDisabled = false;
			RedefineTooltipContent(oppositeDisabledBox);
		}

		foreach (DeviceBox.DeviceBox box in oppositeList)
		{
			if (box.DeviceInfo.SystemId != thisSystemId) continue;

			// The boot device is never disabled by a selection.
			if (box.DeviceInfo.IsBoot) break;

			box.IsDisabled = true;
			RedefineTooltipContent(box);
			oppositeDisabledBox = box;
			break;
		}
	}

	private void EnableBoxInOppositeList(ref DeviceBox.DeviceBox? oppositeDisableBox)
	{
		if (oppositeDisableBox is null) return;

		oppositeDisableBox.IsDisabled = false;
		RedefineTooltipContent(oppositeDisableBox);
		oppositeDisableBox = null;
	}

	/// <summary>
	/// Unlike OnLockStatesChanged, boxes are matched by DeviceId. Every match in both lists is
	/// updated, whether or not a list is shown.
	/// </summary>
	private void OnLockStateChanged(DeviceId deviceId, LockState lockState)
	{
		PostInUIThread(() =>
		{
			foreach (DeviceBox.DeviceBox sourceBox in SourceViewModel.DeviceBoxes)
				if (sourceBox.DeviceInfo.ToDeviceId() == deviceId) sourceBox.LockState = lockState;

			foreach (DeviceBox.DeviceBox targetBox in TargetViewModel.DeviceBoxes)
				if (targetBox.DeviceInfo.ToDeviceId() == deviceId) targetBox.LockState = lockState;
		});
	}

	/// <summary>
	/// The lock service state is adjusted by whether another process is erasing the drive, looked
	/// up by SystemId.
	/// </summary>
	private LockState IsLocked(DeviceInfo dev)
	{
		return __DeviceLockService.IsLocked(dev.ToDeviceId()).WhenBeingErasedByAnotherProcess(
			__FirmwareErasingDrives.IsBeingErasedByAnotherProcess(dev.SystemId)
		);
	}

	private void UnselectIfClickedSource(DeviceBox.DeviceBox clickedBox)
	{
		if (Source == clickedBox) Source = null;
	}

	private void UnselectIfClickedTarget(DeviceBox.DeviceBox clickedBox)
	{
		if (Target == clickedBox) Target = null;
	}

	/// <summary>
	/// Tooltip and special information are recomputed immediately after IsInUse is cleared.
	/// </summary>
	private void ClearInUse(DeviceBox.DeviceBox box)
	{
		box.IsInUse = false;
		AttachTooltipContent(box);
		ApplySpecialInformation(box);
	}

	/// <summary>
	/// The item offers to restrict an unrestricted box and to allow a restricted one.
	/// </summary>
	private string? GetFlyoutText(DeviceBox.DeviceBox box)
	{
		return !box.IsManuallyDisabled ? Str.Get("DeviceBox_Selection_Restrict") : Str.Get("DeviceBox_Selection_Allow");
	}

	/// <summary>
	/// Remembers a selected drive that left the list, so its return
	/// with a new instance can be auto-reselected.
	/// Both the device id (for exact matching) and the last known system id
	/// (fallback when model or serial is missing) are kept.
	/// </summary>
	private sealed class LostSelection
	{
		/// <summary>
		/// System ids are the fallback key. Device ids are stored only for drives that have both
		/// model and serial.
		/// </summary>
		private readonly HashSet<string> __SystemIds = [];
		private readonly HashSet<DeviceId> __DeviceIds = [];

		public void Remember(DeviceInfo device)
		{
			RememberSystemId(device);
			if (HasIdentity(device)) __DeviceIds.Add(device.ToDeviceId());
		}

		/// <summary>
		/// A transient removal: the manual selection should survive it.
		/// </summary>
		public void RememberSystemId(DeviceInfo device)
		{
			if (device.SystemId.HasText()) __SystemIds.Add(device.SystemId);
		}

		public bool Matches(DeviceInfo device)
		{
			// Example: a drive remembered with model and serial returns under a new SystemId and
			// still matches by DeviceId. When only system ids were stored, the id set is empty and
			// matching falls back to SystemId.
			if (HasIdentity(device) && __DeviceIds.Count > 0) return __DeviceIds.Contains(device.ToDeviceId());

			return __SystemIds.Contains(device.SystemId);
		}

		public void Clear()
		{
			__SystemIds.Clear();
			__DeviceIds.Clear();
		}

		/// <summary>
		/// A DeviceId is trusted only when both model and serial have text.
		/// </summary>
		private static bool HasIdentity(DeviceInfo device)
		{
			return device.Model.HasText() && device.Serial.HasText();
		}
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Bundles the initial box values with the step that wires, selects and inserts the box into
	/// its list.
	/// </summary>
	private record BoxCreationData
	{
		public required DeviceInfo DeviceInfo { get; init; }
		public required DeviceSelection Selection { get; init; }
		public required LockState LockState { get; init; }
		public required bool IsManuallyDisabled { get; init; }
		public required bool IsDisabled { get; init; }
		public required bool IsAtaLocked { get; init; }
		public required Action<DeviceBox.DeviceBox> PostCreationActions { get; init; }
	}

	#endregion
}
