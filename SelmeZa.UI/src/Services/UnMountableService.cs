using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Views;

namespace SelmeZa.UI.Services;

/// <summary>
/// Dismounts a job's target before the job starts, asking the user through the main window.
/// </summary>
public class UnMountableService
{
    private readonly IUnmountService __UnmountService;
    private readonly MainWindowsViewModel __MainWindowsViewModel;

    public UnMountableService(IUnmountService unmountService, MainWindowsViewModel mainWindowsViewModel)
    {
        __UnmountService = unmountService;
        __MainWindowsViewModel = mainWindowsViewModel;
    }

    /// <summary>
    /// Runs off the UI thread, because the unmount may wait for the user's answer.
    /// </summary>
    public Task<UnmountResult> TryUnmountDrive(NameId targetId, ProcessType processType) =>
        Task.Run(() => __UnmountService.UnmountTarget(targetId, __MainWindowsViewModel, processType));
}
