/*
 * Covers installer startup: how the static StartupArguments reads a command line, which first
 * screen MainWindow shows for a given argument, and that the install command stays disabled until
 * the licence box is ticked. The UI tests run on the headless Avalonia platform.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Views;
using Xunit;

namespace SelmeZa.Installer.Tests;

public class StartupTests
{
    [Fact]
    public void Arguments_are_read_case_insensitively_and_D_wins()
    {
        // Mixes a dash switch ("-s"), an upper-case switch and both location forms; the /D value
        // is the one kept. The uninstall reasons keep their spaces and pipe as a single value.
        StartupArguments.Parse(["SelmeZaSetup.exe", "-s", "/UPDATE", @"/InstallLocation:C:\Other", @"/D=C:\Apps\SelmeZa", "/UninstallReasons:Slow | Other", "/?"]);

        Assert.True(StartupArguments.Silent);
        Assert.True(StartupArguments.Update);
        Assert.True(StartupArguments.Help);
        Assert.False(StartupArguments.Uninstall);
        Assert.Equal(@"C:\Apps\SelmeZa", StartupArguments.InstallLocation);
        Assert.Equal("Slow | Other", StartupArguments.UninstallReasons);
    }

    [AvaloniaTheory]
    [InlineData("/uninstall", typeof(UninstallView))]
    [InlineData("/IsTestMode", typeof(InstallStartView))]
    public void Arguments_pick_the_first_screen(string argument, Type screen)
    {
        StartupArguments.Parse(["SelmeZaSetup.exe", argument, "/NoUP"]);

        // MainWindow picks its first screen from the arguments parsed just above, so Parse must
        // run before the window is built.
        var window = new MainWindow { DataContext = new MainWindowViewModel() };

        Assert.IsType(screen, window.FindControl<ContentControl>("MainFrame")!.Content);
    }

    [AvaloniaFact]
    public void Accepting_the_licence_enables_install()
    {
        StartupArguments.Parse(["SelmeZaSetup.exe", "/IsTestMode", "/NoUP"]);
        var view = new InstallStartView();
        var window = new Window { Content = view };
        window.Show();
        // The test never sets a DataContext, so the view supplies its own InstallStartViewModel,
        // which is read back after Show.
        var viewModel = (InstallStartViewModel)view.DataContext!;

        Assert.False(viewModel.InstallCommand.CanExecute(null));
        // The box is ticked through the control rather than the view model, so this also checks
        // that the binding reaches the command's CanExecute.
        view.FindControl<CheckBox>("PART_LicenseAgreementCheck")!.IsChecked = true;

        Assert.True(viewModel.InstallCommand.CanExecute(null));
    }
}
