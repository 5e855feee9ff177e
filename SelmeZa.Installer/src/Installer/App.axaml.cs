/*
 * Starts the installer: Initialize hooks the three global exception sources, sets up services,
 * applies the dark theme and loads the XAML, logging and rethrowing any failure. Once the
 * framework is ready, command-line arguments are parsed and settings data is ensured. The app then
 * either runs a windowless command-line flow or shows the main window. All three exception
 * handlers log the error to file and send it to the crash service, and only log if that reporting
 * itself fails.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using SelmeZa.Installer.Theme;
using SelmeZa.Installer.Views;

namespace SelmeZa.Installer;

[SupportedOSPlatform("windows")]
public class App : Application
{
    public override void Initialize()
    {
        try
        {
            // Handlers are attached before services are built, so faults during the rest of
            // startup can still be logged.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            
            TaskScheduler.UnobservedTaskException += OnTaskUnobservedException;
            
            Dispatcher.UIThread.UnhandledException += OnUIThreadUnhandledException;

            ServicesProvider.InitializeServices();

            var themeVariant = ThemeVariant.Dark;
            MoonAvaloniaTheme.UpdateThemeResources(themeVariant);
            AvaloniaXamlLoader.Load(this);

        }
        catch (Exception e)
        {
            FileLogger.Log($"Can't initialize application. Error => {e}");
            throw;
        }
    }
    private async void OnUIThreadUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs? e)
    {
        try
        {
            if (e == null)
            {
                FileLogger.Log("UIThreadUnhandledException");
                return;
            }

            FileLogger.Log($"UIThreadUnhandledException => {e.Exception}");
            // Set before the first await: an async void handler returns to the dispatcher there,
            // so a later assignment would not be seen in time.
            e.Handled = true;
            await ServicesProvider.CrashService.Value.SendCrashEvent(e.Exception);
        }
        catch (Exception exception)
        {
            FileLogger.Log($"Error in OnUIThreadUnhandledException => {exception}");
        }
    }
    
    private async void OnTaskUnobservedException(object? sender, UnobservedTaskExceptionEventArgs? e)
    {
        try
        {
            if (e == null)
            {
                FileLogger.Log($"OnTaskUnobservedException error");
                return;
            }

            FileLogger.Log($"OnTaskUnobservedException => {e.Exception}");
            await ServicesProvider.CrashService.Value.SendCrashEvent(e.Exception);

        }
        catch (Exception exception)
        {
            FileLogger.Log($"Error in OnTaskUnobservedException => {exception}");
        }
    }
    
    private async void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        try
        {
            if (e == null)
            {
                FileLogger.Log($"OnUnhandledException error");
                return;
            }

            FileLogger.Log($"OnUnhandledException => {e.ExceptionObject}");
            // Blocks until the report is sent, since the process may end once this handler
            // returns; an ExceptionObject that is not an Exception is passed as null.
            Task.Run(() => ServicesProvider.CrashService.Value.SendCrashEvent(e.ExceptionObject as Exception)).GetAwaiter().GetResult();

        }
        catch (Exception exception)
        {
            FileLogger.Log($"Error in OnUnhandledException => {exception}");
        }
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Arguments are parsed first because the mode choice below reads the parsed flags.
        StartupArguments.Parse(Environment.GetCommandLineArgs());
        ServicesProvider.ApplicationSettingsService.Value.EnsureRequiredData();

        // Any one of the NoUI, Silent or Help flags skips creating a window entirely.
        if (StartupArguments.NoUI || StartupArguments.Silent || StartupArguments.Help)
        {
            RunCommandLineMode();
        }
        else
        {
            RunNormalMode();
        }

        base.OnFrameworkInitializationCompleted();
    }
    /// <summary>
    /// Runs fire-and-forget from the synchronous framework callback, so failures are caught and
    /// logged here rather than reaching a caller.
    /// </summary>
    private async void RunCommandLineMode()
    {
        try
        {
            await ServicesProvider.CommandLineOperationsService.Value.RunAsync();
        }
        catch (Exception ex)
        {
            FileLogger.Log($"Fatal error in command-line mode: {ex}");
        }
    }
    private void RunNormalMode()
    {
        // Lifetimes other than desktop or single view get no window.
        switch (ApplicationLifetime)
        {
            case IClassicDesktopStyleApplicationLifetime desktop:
                desktop.MainWindow = new MainWindow
                {
                    DataContext = new MainWindowViewModel()
                };
                break;

            case ISingleViewApplicationLifetime singleView:
                singleView.MainView = new MainWindow
                {
                    DataContext = new MainWindowViewModel()
                };
                break;
        }
    }
}
