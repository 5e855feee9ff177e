/*
 * Drives the restore screen by pairing an image file from the source picker with a target device
 * from the selection control. File and target events, subscribed in OnNavigated, feed
 * UpdateCanExecute, which refreshes the button state and command availability. When both sizes are
 * known, the same events rebuild the range options from the recent-settings repository. Restore
 * checks the drive and rejects a source on the target disk. It then asks for confirmation when the
 * image exceeds the device or the chosen range, unmounts the target, builds settings and navigates
 * to the progress view. Dispose removes the event hookups made on navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Humanizer;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Process;
using SelmeZa.BL.Restore;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.Buttons;
using SelmeZa.UI.Controls.DeviceBox;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Interfaces;
using SelmeZa.UI.Models;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.BaseViewModels;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Restore;

public partial class RestoreViewModel : ViewModelBase, IViewModelWithSaveRange
{
  #region Fields

  /// <summary>
  /// Set by UpdateUiState: Disabled when neither source nor target is chosen, HalfDisabled when
  /// only one is, Enabled when both are.
  /// </summary>
  [ObservableProperty] private DisableType _restoreButtonState = DisableType.Disabled;
  /// <summary>
  /// Both tool tips are reset to null on every UpdateUiState call and are not set anywhere else in
  /// this class.
  /// </summary>
  [ObservableProperty] private string _restoreButtonToolTip;
  [ObservableProperty] private string _optionsToolTipOverride;
  [ObservableProperty] private SourceTargetSelectionViewModel _targetSelection;

  private readonly RestoreSourcePickerViewModel _sourcePicker;
  private readonly MainWindowsViewModel _mainWindowsViewModel;
  private readonly ProcessSettingsBuilder _processSettingsBuilder;
  private readonly UnMountableService _unMountableService;
  /// <summary>
  /// Null until InitializeOptions first runs; Restore reads its range, hash, mount and shutdown
  /// values, and Options replaces it with the dialog result.
  /// </summary>
  private ImageOptionViewModel _restoreOptions;
  protected readonly ProcessesRecentSettingsRepository RecentSettingsRepository;
  private readonly ProcessViewModelHelper _processViewModelHelper = new();

  /// <summary>
  /// Taken from the stored settings on navigation, then follows the options after each
  /// InitializeOptions call or accepted options dialog.
  /// </summary>
  [ObservableProperty] private bool _saveRange;

  private readonly ProcessSettingsValidator _processSettingsValidator;

  #endregion

  #region Construct

  public RestoreViewModel(ProcessSettingsBuilder processSettingsBuilder,
    MainWindowsViewModel mainWindowsViewModel,
    UnMountableService unmountService,
    DatabaseContext dbContext,
    SourceTargetSelectionViewModel sourceTargetSelectionViewModel,
    RestoreSourcePickerViewModel restoreSourcePickerViewModel,
    ProcessSettingsValidator processSettingsValidator)
  {
    _processSettingsBuilder = processSettingsBuilder;
    _mainWindowsViewModel = mainWindowsViewModel;
    _unMountableService = unmountService;
    RecentSettingsRepository = dbContext.RecentSettings;
    _processSettingsValidator = processSettingsValidator;
    TargetSelection = sourceTargetSelectionViewModel;
    _sourcePicker = restoreSourcePickerViewModel;
    TargetSelection.NoTargetsExplanation = Str.Get("No_Targets_Restore_explanation");
  }

  #endregion

  #region Methods

  public override void OnNavigated(object navigationModel = null)
  {
    base.OnNavigated(navigationModel);

    // The custom source control shares the injected picker view model, so file choices made in it
    // raise FilePathChanged here.
    TargetSelection.CustomSource = new RestoreSourcePicker { DataContext = _sourcePicker };
    TargetSelection.TargetChanged += TargetChangedHandler;
    _sourcePicker.FilePathChanged += FilePathChangeHandler;

    // Targets are loaded before UpdateCanExecute so the first state check sees the loaded
    // selection.
    TargetSelection.Load();
    UpdateCanExecute();
    
    SaveRange = RecentSettingsRepository.Get().RestoreProcessSettings.SaveRange;
  }

  private void TargetChangedHandler(DeviceBox oldValue, DeviceBox newValue)
  {
    // Only reacts when a target appears or disappears; switching directly from one device to
    // another returns here without rebuilding options or refreshing state.
    if (oldValue != null && newValue != null)
      return;

    var fileSize = _sourcePicker.ChosenFileSize;
    if (newValue != null)
    {
      var deviceInfo = DeviceRangeInfo.FromDeviceInfo(newValue.DeviceInfo);
      // force: true rebuilds the options even if they exist, so the range is clamped again to the
      // newly chosen device's size.
      if (fileSize > 0 && deviceInfo.SizeInBytes > 0)
        InitializeOptions(deviceInfo, fileSize, force: true);
    }

    UpdateCanExecute();
  }

  private void FilePathChangeHandler(string newPath)
  {
    // The check ignores case and trailing whitespace, so "disk.ISO " matches; such a file only
    // triggers the notice, and options and button state are left untouched.
    if (newPath.TrimEnd().ToLower().EndsWith(".iso"))
    {
      App.ShowInformation(Str.Get("Restore_IsoUnsupported"), Str.Get("Restore_IsoUnsupported_Text"), TextAlignment.Center);
      return;
    }
    var fileSize = _sourcePicker.ChosenFileSize;
    var deviceInfo = DeviceRangeInfo.FromDeviceInfo(TargetSelection.Target?.DeviceInfo);
    // Options are rebuilt only when both the file size and the target size are known to be
    // positive.
    if (fileSize > 0 && deviceInfo.SizeInBytes > 0)
      InitializeOptions(deviceInfo, fileSize, force: true);
    UpdateCanExecute();
  }

  private void UpdateCanExecute()
  {
    UpdateUiState();
    RestoreCommand.NotifyCanExecuteChanged();
    OptionsCommand.NotifyCanExecuteChanged();
  }

  /// <summary>
  /// Gates both the Restore and Options commands; a source larger than the target does not block
  /// them, because Restore asks for confirmation instead.
  /// </summary>
  private bool CanRestore()
  {
    var state = GetRestoreState();
    return state.HasSource && state.HasTarget;
  }

  private void UpdateUiState()
  {
    var state = GetRestoreState();

    RestoreButtonToolTip = null;
    OptionsToolTipOverride = null;

    if (!state.HasSource || !state.HasTarget)
      RestoreButtonState = state.HasSource || state.HasTarget
        ? DisableType.HalfDisabled : DisableType.Disabled;
    else
      RestoreButtonState = DisableType.Enabled;
  }

  private (bool HasSource, bool HasTarget, bool TargetTooSmall) GetRestoreState()
  {
    var hasSource = _sourcePicker.HasSelected();
    var hasTarget = TargetSelection.Target != null;
    var targetTooSmall = false;

    if (hasSource && hasTarget)
    {
      var sourceSize = _sourcePicker.ChosenFileSize;
      var targetSize = TargetSelection.Target?.DeviceInfo?.SizeInBytes ?? 0;
      // True only when both sizes are positive and the source is larger, e.g. an 8 GiB image on a
      // 4 GiB device; an unknown size of 0 gives false.
      targetTooSmall = sourceSize > 0 && targetSize > 0 && sourceSize > targetSize;
    }

    return (hasSource, hasTarget, targetTooSmall);
  }

  [RelayCommand(CanExecute = nameof(CanRestore))]
  private async Task Restore()
  {
    var selectedTargetDevice = TargetSelection.Target?.DeviceInfo;
    if (selectedTargetDevice == null)
    {
      __Logger.LogInformation("No selected devices");
      return;
    }

    // An inaccessible drive stops the restore before any settings are built or the drive is
    // unmounted.
    if (!IsValidDrive(selectedTargetDevice))
    {
      await ShowDriveInaccessibleError(selectedTargetDevice.Model);
      return;
    }

    var choseFilePath = _sourcePicker.ChosenFilePath;
    var sourceId = new FileId(choseFilePath);
    var target = DataSourceModel.FromDeviceInfo(selectedTargetDevice);
    // A false result means the image file lives on the device chosen as target, so writing to it
    // is refused.
    if (_processSettingsValidator.CheckBackupRestoreSameDevice(__DeviceService, target.Id.FromNameId<DeviceId>(), sourceId) == false)
    {
      await App.ShowError(Str.Get("Restore_CannotRestoreFromTheSameDisk"));
      return;
    }

    var chosenFileSize = _sourcePicker.ChosenFileSize;
    // No force here, so options already edited in the dialog are kept; they are only built if none
    // exist yet.
    InitializeOptions(DeviceRangeInfo.FromDeviceInfo(selectedTargetDevice), chosenFileSize);

    // The dialog carries both sizes; any answer other than Yes cancels before the target is
    // unmounted.
    if (RequiresRestoreConfirmation(selectedTargetDevice.SizeInBytes, chosenFileSize))
    {
      var confirmResult = await App.ShowDialog(new UserRequestModel
      {
        UserRequest = UserRequest.ContinueRestoreWithRangeOrSmallTarget,
        ProcessType = ProcessType.Restore,
        RequestData = new SourceTargetSizeRequestData
        {
          SourceSizeInBytes = chosenFileSize,
          TargetSizeInBytes = selectedTargetDevice.SizeInBytes
        }
      });
      
      if (confirmResult != DialogResult.Yes)
        return;
    }

    var unmountableResult = await _unMountableService.TryUnmountDrive(target.Id, ProcessType.Restore);

    // Results other than Success and Failed leave the screen as it is.
    switch (unmountableResult)
    {
      case UnmountResult.Success:
      {
        // The written length is the inclusive range length capped at the file size: range 0..9,999
        // with a 4,000-byte file gives 4,000, while range 100..199 gives 100.
        var restoreSettings = _processSettingsBuilder
          .WithSourceTarget(sourceId, target.Id)
          .WithRangeSettings(_restoreOptions.BytesStart,
            Math.Min(1 + _restoreOptions.BytesEnd - _restoreOptions.BytesStart, chosenFileSize),
            _restoreOptions.IsDiskRangedChanged)
          .WithHashSettings(_restoreOptions.SelectedHashType)
          .WithMountTargetSettings(_restoreOptions.IsMountTarget)
          .WithShutdownOnSuccess(_restoreOptions.ShutdownOnSuccess)
          .BuildRestoreSettings();

        var navigationModel = new SourceTargetNavigationModel
        {
          Source = new DataSourceModel { Id = sourceId, SizeInBytes = chosenFileSize, Name = choseFilePath, Serial = string.Empty },
          Target = target,
          Settings = restoreSettings
        };
        
        // Picker settings are persisted only once a restore actually proceeds.
        _sourcePicker.SaveSettings();
        __NavigationService.Navigate(ApplicationView.RestoreInProgress, navigationModel);
        break;
      }
      case UnmountResult.Failed:
        await App.ShowError(Str.Get("Unmount_Target_Device_Error"));
        break;
    }
  }

  [RelayCommand(CanExecute = nameof(CanRestore))]
  private async Task Options()
  {
    var fileSize = _sourcePicker.ChosenFileSize;
    var deviceInfo = DeviceRangeInfo.FromDeviceInfo(TargetSelection.Target?.DeviceInfo);
    InitializeOptions(deviceInfo, fileSize);
    // The dialog edits a clone, so cancelling leaves the current options untouched.
    var restoreOptionsClone = _restoreOptions.Clone();
    var userRequestModel = new UserRequestModel<BaseRequestData>
    {
      UserActionRequest = UserActionRequest.ShowImageOptions,
      RequestData = CreateBaseRequestData(deviceInfo),
      ViewModel = restoreOptionsClone,
      ProcessType = ProcessType.Restore
    };

    var dialogModel = await Task.Run(() => _mainWindowsViewModel.RequestActionDialog(userRequestModel));

    // A null dialog model or any result other than Ok discards the edits.
    if (dialogModel?.Result != DialogResult.Ok)
      return;
    
    // If the returned data is not an ImageOptionViewModel, the options become null and the next
    // InitializeOptions call rebuilds them from stored settings.
    _restoreOptions = dialogModel.Data as ImageOptionViewModel;
    if (_restoreOptions == null)
    {
      __Logger.LogWarning("Can't restore options. Value is null");
      return;
    }
    // Recomputes the range-changed flag against the current target size before it is stored.
    _restoreOptions.SetIsDiskRangeChanged(deviceInfo.SizeInBytes);

    // Stores hash type, mount choice and range so later InitializeOptions calls start from them.
    RecentSettingsRepository.Update(it =>
    {
      it.RestoreProcessSettings.HashType = _restoreOptions.SelectedHashType;
      it.RestoreProcessSettings.IsMountTarget = _restoreOptions.IsMountTarget;
      _processViewModelHelper.FillProcessSettingsRange(it.RestoreProcessSettings, _restoreOptions);
    });
    SaveRange = _restoreOptions.SaveRange;
  }

  /// <summary>
  /// Builds the options once, or again when forced, from stored settings, fitting the byte range to
  /// both device and file.
  /// </summary>
  private void InitializeOptions(DeviceRangeInfo selectedDeviceInfo, long fileSize, bool force = false)
  {
    if (_restoreOptions != null && !force)
      return;

    var recentSettings = RecentSettingsRepository.Get();
    var recentRestoreProcessSettings = recentSettings.RestoreProcessSettings;
    var from = 0L;
    var deviceSize = selectedDeviceInfo.SizeInBytes;
    // The default inclusive range covers the whole file, 0..fileSize-1.
    var to = fileSize - 1;

    // A saved range is clamped to the device, reset to start at 0 if inverted, then trimmed to the
    // file length. For example, saved 0..9,999, device 5,000 and file 3,000 becomes 0..4,999 and
    // then 0..2,999.
    if (recentRestoreProcessSettings.SaveRange)
    {
      from = recentRestoreProcessSettings.RangeStart;
      to = recentRestoreProcessSettings.RangeEnd;
      if (to >= deviceSize)
        to = deviceSize - 1;
      if (from > to)
        from = 0;
      if (to - from >= fileSize)
        to = from + fileSize - 1;
    }
    else
    {
      // Without a saved range the end is only clamped to the device, e.g. an 8,000-byte file on a
      // 5,000-byte device gives 0..4,999.
      if (to >= deviceSize)
        to = deviceSize - 1;
    }

    _restoreOptions = new RestoreOptionViewModel
    {
      BytesStart = from,
      BytesEnd = to,
      SaveRange = recentRestoreProcessSettings.SaveRange,
      IsMountTarget = recentRestoreProcessSettings.IsMountTarget,
      SelectedHashType = recentRestoreProcessSettings.HashType,
      IsDiskRangedChanged = recentRestoreProcessSettings.IsDiskRangedChanged,
      SourceFileSize = fileSize
    };
    
    SaveRange = _restoreOptions.SaveRange;
  }

  /// <summary>
  /// Confirmation is needed when the image exceeds the device or, if the range was changed, exceeds
  /// the range.
  /// </summary>
  private bool RequiresRestoreConfirmation(long targetSize, long sourceSize)
  {
    // Without options, only the plain size comparison applies.
    if (_restoreOptions == null)
      return sourceSize > 0 && targetSize > 0 && sourceSize > targetSize;

    _restoreOptions.SetIsDiskRangeChanged(targetSize);

    var isRangeChanged = _restoreOptions.IsDiskRangedChanged;
    var rangeStart = _restoreOptions.BytesStart;
    var rangeEnd = _restoreOptions.BytesEnd;
    // Inclusive length: a range of 0..2,999 holds 3,000 bytes, so a 4,000-byte source with a
    // changed range needs confirmation.
    var availableSize = rangeEnd - rangeStart + 1;
    var targetTooSmall = sourceSize > 0 && targetSize > 0 && sourceSize > targetSize;
    var sourceExceedsRange = isRangeChanged && sourceSize > availableSize;

    return sourceExceedsRange || targetTooSmall;
  }

  /// <summary>
  /// Detaches both event handlers, clears the custom source and unloads the selection, so those
  /// view models stop calling into this instance.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    base.Dispose(disposing);

    if (_sourcePicker != null)
      _sourcePicker.FilePathChanged -= FilePathChangeHandler;
    if (TargetSelection != null)
    {
      TargetSelection.TargetChanged -= TargetChangedHandler;
      TargetSelection.CustomSource = null;
      TargetSelection.Unload();
    }
  }

  #endregion
}
