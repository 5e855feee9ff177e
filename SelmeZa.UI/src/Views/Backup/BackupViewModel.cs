/*
 * Drives the Backup screen from navigation to job start. OnNavigated puts the file picker into the
 * source/target selector, hooks the source and path events, and loads the selector; those events
 * mostly refresh the two commands. The Backup command validates the choice, builds BackupSettings
 * and opens the in-progress screen. Options edits a copy of the image options in a dialog, and
 * ApplyOptions keeps the result. __BackupOptions is built lazily from the recent settings and
 * rebuilt on each source change. OnNavigatedFrom undoes the hooks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Controls.Buttons;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Interfaces;
using SelmeZa.UI.Models;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Views.Backup;

/// <summary>
/// The Backup screen: a source drive, a target file (format and split size on the picker) and the
/// range and hash options.
/// </summary>
public partial class BackupViewModel : ViewModelBase, IViewModelWithSaveRange
{
    private readonly MainWindowsViewModel __MainWindowsViewModel;
    private readonly ProcessSettingsBuilder __ProcessSettingsBuilder;
    private readonly ProcessSettingsValidator __ProcessSettingsValidator;
    private readonly IStartupArguments __StartupArguments;
    private readonly ProcessesRecentSettingsRepository __RecentSettingsRepository;
    private readonly ProcessViewModelHelper __ProcessViewModelHelper = new();
    /// <summary>
    /// Null until InitializeOptions first runs; Backup and Options both call it before reading the
    /// options.
    /// </summary>
    private ImageOptionViewModel __BackupOptions;

    [ObservableProperty] private SourceTargetSelectionViewModel __SourceTargetSelection;
    [ObservableProperty] private BackupTargetPickerViewModel __TargetPicker;
    [ObservableProperty] private bool __SaveRange;
    /// <summary>
    /// Starts Disabled; CanBackup overwrites it each time the commands are re-queried.
    /// </summary>
    [ObservableProperty] private DisableType __BackupButtonState = DisableType.Disabled;

    public BackupViewModel(
        MainWindowsViewModel           mainWindowsViewModel,
        ProcessSettingsBuilder         processSettingsBuilder,
        ProcessSettingsValidator       processSettingsValidator,
        DatabaseContext                dbContext,
        IStartupArguments              startupArguments,
        SourceTargetSelectionViewModel sourceTargetSelectionViewModel,
        BackupTargetPickerViewModel    backupTargetPickerViewModel)
    {
        __MainWindowsViewModel     = mainWindowsViewModel;
        __ProcessSettingsBuilder   = processSettingsBuilder;
        __ProcessSettingsValidator = processSettingsValidator;
        __StartupArguments         = startupArguments;
        __RecentSettingsRepository = dbContext.RecentSettings;
        SourceTargetSelection      = sourceTargetSelectionViewModel;
        TargetPicker               = backupTargetPickerViewModel;
    }

    public override void OnNavigated(object navigationModel = null)
    {
        base.OnNavigated(navigationModel);

        // A new picker control is created on each navigation and bound to the same picker view
        // model.
        SourceTargetSelection.CustomTarget = new BackupTargetPicker { DataContext = TargetPicker };
        // Paired with the removals in OnNavigatedFrom. Without them, a reused instance would gain
        // another handler on each visit and run it repeatedly.
        SourceTargetSelection.SourceChanged += SourceChanged;
        TargetPicker.FilePathChanged += FilePathChanged;

        SourceTargetSelection.Load();
        UpdateCanExecute();
        SaveRange = __RecentSettingsRepository.Get().BackupProcessSettings.SaveRange;
    }

    private void SourceChanged(Controls.DeviceBox.DeviceBox oldValue, Controls.DeviceBox.DeviceBox newValue)
    {
        if (newValue != null)
        {
            // The suggested file name follows the source drive unless the user chose one.
            TargetPicker.UpdateFilePathFromDeviceInfo(newValue.DeviceInfo);
            // Forcing a rebuild makes the range follow the new drive's size instead of the
            // previous drive's.
            InitializeOptions(DeviceRangeInfo.FromDeviceInfo(newValue.DeviceInfo), true);
        }

        // Also runs when the source is cleared, so the buttons drop back.
        UpdateCanExecute();
    }

    private void FilePathChanged(string path) => UpdateCanExecute();

    private void UpdateCanExecute()
    {
        // Re-querying CanBackup is also what refreshes BackupButtonState, since that method sets
        // it.
        BackupCommand.NotifyCanExecuteChanged();
        OptionsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Half-disabled while only one of the source drive and the target file is chosen.
    /// </summary>
    private bool CanBackup()
    {
        var source = SourceTargetSelection.Source != null;
        var target = TargetPicker.HasSelected();

        // A source with no file gives HalfDisabled and false. Both give Enabled and true, and
        // neither gives Disabled.
        BackupButtonState = source && target ? DisableType.Enabled
            : source || target ? DisableType.HalfDisabled
            : DisableType.Disabled;

        return source && target;
    }

    private bool CanShowOptions() => SourceTargetSelection.Source != null;

    [RelayCommand(CanExecute = nameof(CanBackup))]
    private async Task Backup()
    {
        // Rechecked here, independent of CanExecute; a missing choice is only logged.
        var sourceDevice = SourceTargetSelection.Source?.DeviceInfo;
        if (sourceDevice == null || !TargetPicker.HasSelected())
        {
            __Logger.LogInformation("No selected source or target file");
            return;
        }

        if (!IsValidDrive(sourceDevice))
        {
            await ShowDriveInaccessibleError(sourceDevice.Model);
            return;
        }

        var targetId = new FileId(TargetPicker.ChosenFilePath);
        // Refuses to write the image file onto the drive being backed up.
        if (!__ProcessSettingsValidator.CheckBackupRestoreSameDevice(__DeviceService, sourceDevice.ToDeviceId(), targetId))
        {
            await App.ShowError(Str.Get("Backup_CannotBackupOnTheSameDisk"));
            return;
        }

        // Without force, options edited in the dialog survive; they are built here only if none
        // exist yet.
        InitializeOptions(DeviceRangeInfo.FromDeviceInfo(sourceDevice), false);

        var source = DataSourceModel.FromDeviceInfo(sourceDevice);
        var navigationModel = new SourceTargetNavigationModel
        {
            Source   = source,
            Target   = new DataSourceModel { Id = targetId, SizeInBytes = 0, Name = targetId.Path, Serial = string.Empty },
            Settings = BuildSettings(source.Id, targetId),
        };

        TargetPicker.SaveSettings();
        __NavigationService.Navigate(ApplicationView.BackupInProgress, navigationModel);
    }

    /// <summary>
    /// The range end is inclusive, so the count is end - start + 1. The split size is counted in
    /// the picker's unit (GB, or the /NumericMultiplier unit); 0 means one file.
    /// </summary>
    public BackupSettings BuildSettings(NameId sourceId, FileId targetId)
    {
        // Without a multiplier the unit is 1 << 30 bytes, so a split size of 4 becomes 4 ×
        // 1073741824 = 4294967296 bytes. An unsplit backup passes 0.
        var unit = __StartupArguments.NumericMultiplier > 0 ? __StartupArguments.NumericMultiplier : 1L << 30;
        var splitSize = TargetPicker.IsSplit ? TargetPicker.SplitSize * unit : 0;

        // A start of 0 and an end of 999 give a count of 1000 bytes.
        return __ProcessSettingsBuilder
            .WithSourceTarget(sourceId, targetId)
            .WithRangeSettings(__BackupOptions.BytesStart, 1 + __BackupOptions.BytesEnd - __BackupOptions.BytesStart, __BackupOptions.IsDiskRangedChanged)
            .WithHashSettings(__BackupOptions.SelectedHashType)
            .WithBackupTargetFilesSettings(TargetPicker.CompressionFormat, splitSize)
            .WithShutdownOnSuccess(__BackupOptions.ShutdownOnSuccess)
            .BuildBackupSettings();
    }

    [RelayCommand(CanExecute = nameof(CanShowOptions))]
    private void Options()
    {
        // Source is read with ?. here; CanShowOptions enables the command only while a source is
        // chosen.
        var diskRange = DeviceRangeInfo.FromDeviceInfo(SourceTargetSelection.Source?.DeviceInfo);
        InitializeOptions(diskRange, false);

        // The dialog edits a copy; only an accepted dialog replaces the options.
        _ = Task.Run(() =>
        {
            // RequestActionDialog returns its answer directly rather than as a task. It therefore
            // runs on a pool thread, which leaves the UI thread free while the dialog is open.
            var dialogModel = __MainWindowsViewModel.RequestActionDialog(new UserRequestModel<BaseRequestData>
            {
                UserActionRequest = UserActionRequest.ShowImageOptions,
                RequestData       = CreateBaseRequestData(diskRange),
                ViewModel         = __BackupOptions.Clone(),
                ProcessType       = ProcessType.Backup
            });

            // Any answer whose Data is not an ImageOptionViewModel, a null answer included, leaves
            // the options as they were.
            if (dialogModel?.Data is not ImageOptionViewModel options)
                return;

            // ApplyOptions sets an observable property, so it is posted back to the UI thread.
            PostInUIThread(() => ApplyOptions(options, diskRange.SizeInBytes));
        });
    }

    /// <summary>
    /// Takes the options the dialog returned and stores them as the recent Backup settings.
    /// </summary>
    public void ApplyOptions(ImageOptionViewModel options, long diskSizeInBytes)
    {
        __BackupOptions = options;
        // The range-changed flag is recomputed against the drive size passed in.
        __BackupOptions.SetIsDiskRangeChanged(diskSizeInBytes);
        // Stored so that the next InitializeOptions, on this visit or a later one, starts from
        // these values.
        __RecentSettingsRepository.Update(it =>
        {
            it.BackupProcessSettings.HashType = __BackupOptions.SelectedHashType;
            it.BackupProcessSettings.IsDiskRangedChanged = __BackupOptions.IsDiskRangedChanged;
            __ProcessViewModelHelper.FillProcessSettingsRange(it.BackupProcessSettings, __BackupOptions);
        });

        SaveRange = __BackupOptions.SaveRange;
    }

    /// <summary>
    /// Without force, options already built (or edited in the dialog) are kept.
    /// </summary>
    public void InitializeOptions(DeviceRangeInfo selectedDeviceInfo, bool force)
    {
        // The guard that makes force matter: when options exist and force is false, nothing is
        // reread.
        if (__BackupOptions != null && !force)
            return;

        var backupSettings = __RecentSettingsRepository.Get().BackupProcessSettings;
        // The helper fits the stored range to the selected drive's size.
        var (bytesStart, bytesEnd) = __ProcessViewModelHelper.GetProcessRange(backupSettings, selectedDeviceInfo.SizeInBytes);
        __BackupOptions = new ImageOptionViewModel
        {
            BytesStart          = bytesStart,
            BytesEnd            = bytesEnd,
            SaveRange           = backupSettings.SaveRange,
            SelectedHashType    = backupSettings.HashType,
            IsDiskRangedChanged = backupSettings.IsDiskRangedChanged,
        };

        SaveRange = __BackupOptions.SaveRange;
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        SourceTargetSelection.SourceChanged -= SourceChanged;
        TargetPicker.FilePathChanged -= FilePathChanged;
        SourceTargetSelection.Unload();
        // Drops the picker control created in OnNavigated.
        SourceTargetSelection.CustomTarget = null;
    }
}
