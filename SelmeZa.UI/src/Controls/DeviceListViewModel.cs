using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.Controls;

/// <summary>
/// Follows the observed drives and gives each one with the task counts stored for it.
/// </summary>
public partial class DeviceListViewModel : ViewModelBase
{
    private readonly IProcessesRepository __ProcessesRepository;
    private bool __IsDisposed;

    public DeviceListViewModel(IProcessesRepository processesRepository)
    {
        __ProcessesRepository = processesRepository;
    }

    public void Load()
    {
        __IsDisposed = false;
        SubscribeToDeviceCollectionChanges();
    }

    /// <summary>
    /// Builds the extended entries off the UI thread and hands each one to add on the UI thread.
    /// </summary>
    protected void AddExtendedDeviceInfos(IEnumerable<DeviceInfo> devices, Action<ExtendedDeviceInfo> add)
    {
        var extended = devices.Select(device =>
        {
            var entity = __ProcessesRepository.FindDataSource(device.ToDeviceId());
            return new ExtendedDeviceInfo
            {
                MainInfo = device,
                CloneCount = entity?.CloneCount ?? 0,
                BackupCount = entity?.BackupCount ?? 0,
                RestoreCount = entity?.RestoreCount ?? 0,
                EraseCount = entity?.EraseCount ?? 0,
                LastTask = entity?.LastTask,
                AverageReadSpeed = entity?.ReadSpeedCount > 0 ? entity.ReadSpeed : null,
                AverageWriteSpeed = entity?.WriteSpeedCount > 0 ? entity.WriteSpeed : null
            };
        }).ToList();

        PostWhileAlive(() => extended.ForEach(add));
    }

    /// <summary>
    /// Posts to the UI thread; the action is dropped when this object was disposed meanwhile.
    /// </summary>
    protected void PostWhileAlive(Action action)
        => PostInUIThread(() =>
        {
            if (!__IsDisposed)
                action();
        });

    protected override void Dispose(bool disposing)
    {
        __IsDisposed = true;
        UnsubscribeFromDeviceCollectionChanges();
        base.Dispose(disposing);
    }
}
