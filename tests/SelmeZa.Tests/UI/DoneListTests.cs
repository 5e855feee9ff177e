/*
 * Stores three processes against one emulated drive and checks that the done widget lists only the
 * finished ones, newest first, each showing the drive's serial.
 */
using Avalonia.Headless.XUnit;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.UI.Views.Dashboard.Widgets;
using Xunit;

namespace SelmeZa.Tests.UI;

public class DoneListTests
{
    [AvaloniaFact]
    public async Task DoneWidget_ListsTheStoredFinishedTasks_NewestFirst()
    {
        using var host = new UiHost();
        var processes = host.Get<IProcessesRepository>();
        var drive = new DeviceEntity { NameId = new DeviceId("Emulated disk", "EMU-0001", 1 << 20).Representation, SizeInBytes = 1 << 20 };
        // The drive is stored before the processes that name it as their Target.
        processes.AddDataSource(drive);
        var now = DateTimeOffset.Now.ToUnixTimeSeconds();
        // The processes end at now − 7200 (Erase, success), now − 60 (Clone, failed) and now
        // (Backup, still running). The running one is expected to be left out, and Clone comes
        // first because it ended later.
        foreach (var (type, status, ended) in new[] { (ProcessType.Erase, ProcessStatus.Success, now - 7200), (ProcessType.Clone, ProcessStatus.Failed, now - 60),
                                                      (ProcessType.Backup, ProcessStatus.Running, now) })
            processes.Add(new ProcessEntity { Type = type, Result = (int)status, DateStart = ended - 30, DateEnd = ended, Target = drive, SpeedGraphEntity = new SpeedGraphEntity() });

        var done = host.Get<DoneWidgetViewModel>();
        await done.Load();

        Assert.Equal([(ProcessType.Clone, ProcessStatus.Failed), (ProcessType.Erase, ProcessStatus.Success)],
                     done.FinishedProcesses.Select(it => (it.Type, it.Status)));
        Assert.All(done.FinishedProcesses, it => Assert.Equal("EMU-0001", it.TargetSerial));
    }
}
