/*
 * Opens the drive page view model for emulated drives picked by model and checks the health
 * verdict, notes kept per drive, and the snapshot history list. Open navigates a freshly resolved
 * page to the named drive, then pumps the UI dispatcher until the details arrive.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using SelmeZa.Common.Emulators;
using SelmeZa.UI.Models;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views;
using Xunit;

namespace SelmeZa.Tests.UI;

public class DrivePageTests
{
    [AvaloniaTheory]
    [InlineData("SMART Healthy HDD", "Good", false)]
    [InlineData("SMART Failing HDD", "Bad", true)]
    public async Task TheHealthVerdict_FollowsTheDrive(string model, string verdict, bool hasReasons)
    {
        using var host = new UiHost("/EnableEmulators");
        var page = await Open(host, model);

        Assert.Equal(verdict, page.HealthVerdictText);
        Assert.Equal(hasReasons, page.HasHealthReasons);
    }

    [AvaloniaFact]
    public async Task ANote_StaysWithItsDrive()
    {
        using var host = new UiHost("/EnableEmulators");
        var page = await Open(host, "SMART Failing HDD");
        page.NoteText = "24 pending sectors";
        page.SaveNote();

        // Each Open navigates again, and the note saved on the failing drive comes back only for
        // that drive, while the healthy one shows an empty note.
        Assert.Equal(string.Empty, (await Open(host, "SMART Healthy HDD")).NoteText);
        Assert.Equal("24 pending sectors", (await Open(host, "SMART Failing HDD")).NoteText);
    }

    [AvaloniaFact]
    public async Task ASnapshotTaken_IsListed_AndTwoMarkedOnesCanBeCompared()
    {
        using var host = new UiHost("/EnableEmulators");
        var page = await Open(host, "SMART Failing HDD");
        // The page hides the history of emulated drives; the list itself works on any drive.
        var history = page.History;
        history.Reset(page.DeviceInfo);
        await history.Load();
        await history.TakeSnapshotCommand.ExecuteAsync(null);

        // After Load and one taken snapshot, the test expects two entries, and marking both
        // enables the compare command.
        Assert.Equal(2, history.Items.Count);
        history.ToggleMarkCommand.Execute(history.Items[0]);
        history.ToggleMarkCommand.Execute(history.Items[1]);
        Assert.True(history.CompareSelectedCommand.CanExecute(null));
    }

    private static async Task<DrivePageViewModel> Open(UiHost host, string model)
    {
        var emulators = host.Get<IEmulatorService>();
        // RegisterEmulators runs on every Open, which is called several times within one host in
        // the note test.
        emulators.RegisterEmulators();
        var page = host.Get<DrivePageViewModel>();
        page.OnNavigated(new DrivePageNavigationModel
        {
            ExtendedDeviceInfo = emulators.GetDevices().First(it => it.Model == model).EmptyExtendedStats()
        });

        // The details are read in the background and applied on the UI thread.
        for (var i = 0; i < 100 && page.Details == null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }

        Assert.NotNull(page.Details);
        return page;
    }
}
