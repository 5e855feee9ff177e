/*
 * Gives the drive page view model its services, each resolved from the application service locator
 * when an instance is constructed, plus state for the device position, range info, position text
 * and drive history. Help-page QR content is shown as a plain centered information dialog that
 * carries the address as text. Each edit to the note text cancels the token handed out for the
 * previous edit and passes a new one to SaveNoteLater, except while a note is being loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.BL;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Notes;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;
using SelmeZa.Domain;
using SelmeZa.UI.Controls.Selectors;
using SelmeZa.UI.Services;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;

namespace SelmeZa.UI.Views;

public partial class DrivePageViewModel : NavigationBase
{
    /// <summary>
    /// These fields are filled once per instance through the locator, not through constructor
    /// parameters.
    /// </summary>
    private readonly IDeviceDetailsService __DeviceDetailsService = ApplicationServiceLocator.GetService<IDeviceDetailsService>();
    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository = ApplicationServiceLocator.GetService<IApplicationSettingsRepository>();
    private readonly IDeviceMountService __DeviceMountService = ApplicationServiceLocator.GetService<IDeviceMountService>();
    private readonly IRemovableMediaService __RemovableMediaService = ApplicationServiceLocator.GetService<IRemovableMediaService>();
    private readonly IDiskOnlineStateService __DiskOnlineStateService = ApplicationServiceLocator.GetService<IDiskOnlineStateService>();
    private readonly IDrivePowerService __DrivePowerService = ApplicationServiceLocator.GetService<IDrivePowerService>();
    private readonly IRunningProcessesService __RunningProcessesService = ApplicationServiceLocator.GetService<IRunningProcessesService>();
    private readonly IWinPEService __WinPEService = ApplicationServiceLocator.GetService<IWinPEService>();
    private readonly IDirectoriesService __DirectoriesService = ApplicationServiceLocator.GetService<IDirectoriesService>();
    private readonly IProcessesRepository __ProcessesRepository = ApplicationServiceLocator.GetService<IProcessesRepository>();
    private readonly ITelemetryService __TelemetryService = ApplicationServiceLocator.GetService<ITelemetryService>();
    private readonly IDriveSnapshotService __SnapshotService = ApplicationServiceLocator.GetService<IDriveSnapshotService>();
    private readonly IUnreadableDrives __UnreadableDrives = ApplicationServiceLocator.GetService<IUnreadableDrives>();
    private readonly IFirmwareErasingDrives __FirmwareErasingDrives = ApplicationServiceLocator.GetService<IFirmwareErasingDrives>();
    private readonly AtaUnlockDialog __AtaUnlockDialog = ApplicationServiceLocator.GetService<AtaUnlockDialog>();
    /// <summary>
    /// Both positions start at -1, before any device position has been assigned.
    /// </summary>
    private int __DevicePosition = -1;
    private int __GoneDevicePosition = -1;
    public DriveHistoryViewModel History { get; } = new DriveHistoryViewModel();
    /// <summary>
    /// The toolkit generator wraps this field in an observable property; its starting value comes
    /// from FromDeviceInfo(null), not from null.
    /// </summary>
    [ObservableProperty]
    private DeviceRangeInfo __DeviceRangeInfo = DeviceRangeInfo.FromDeviceInfo(null);
    [ObservableProperty]
    private string __DevicePositionText = string.Empty;
    private readonly IDriveNoteService __NoteService = ApplicationServiceLocator.GetService<IDriveNoteService>();

    /// <summary>WinPE has no browser: the help page's address is shown for reading off the screen.</summary>
    private Task ShowQrCode(QrCodePopupContent content) =>
        __DialogService.ShowInformation(content.Caption, content.Description + Environment.NewLine + content.Address, Avalonia.Media.TextAlignment.Center);

    /// <summary>
    /// Partial hook that the observable property generator calls after the note text changes.
    /// </summary>
    partial void OnNoteTextChanged(string value)
    {
        // Text set while a note is loading is not passed on for saving.
        if (__IsLoadingNote)
            return;

        // The null-conditional call covers the first edit, when no source exists yet; after the
        // swap, only the newest edit's token is left uncancelled.
        __NoteSaveDelay?.Cancel();
        __NoteSaveDelay = new CancellationTokenSource();

        // SaveNoteLater gets this edit's token, so the next edit can cancel it.
        SaveNoteLater(__NoteSaveDelay.Token);
    }
}
