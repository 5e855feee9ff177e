/*
 * Starts the Avalonia application. It registers process-wide exception handlers and shows a splash
 * window. It then builds and starts a generic host off the UI thread and uses the host's services
 * to parse startup arguments, configure Serilog, initialize services, apply the saved theme and
 * show the main view. State is shared through GlobalHost, the two nullable fields and
 * ApplicationServiceLocator.Services, so the order matters: the host must exist before any service
 * lookup, and the exception handlers fall back to the static Serilog logger until the error
 * service is resolved. On desktop, closing the app stops and disposes the host, and a background
 * loop mirrors process progress onto the Windows taskbar every three seconds.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Avalonia.Threading;
using System.Diagnostics;
using Serilog;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Views;
using SelmeZa.Infrastructure;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Startup;
using SelmeZa.BL;
using SelmeZa.UI.Styles.Theme;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Services;
using SelmeZa.UI.DependencyInjection;
using Microsoft.Extensions.Logging;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Domain.Services;
using Avalonia.Styling;
using Humanizer;
using SelmeZa.Infrastructure.Updater;
using SelmeZa.UI.Windows;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Null until InitGlobalHost finishes, and reset to null by the desktop Exit handler after
        /// the host is disposed.
        /// </summary>
        public IHost GlobalHost { get; private set; }

        /// <summary>
        /// Stays null until it is resolved after the host starts; the exception handlers check it
        /// and fall back to Log.Fatal when it is null.
        /// </summary>
        private ErrorsHandlingService? __ErrorsHandlingService;
        /// <summary>
        /// Assigned by InitLogger; LogWithDefaultLogger tolerates null, but the direct uses below
        /// assume InitLogger has already run.
        /// </summary>
        private ILogger<App>? __Logger;

        public override void Initialize()
        {
            try
            {
                // The lambda fits a void delegate, so the Task from the async handler is discarded
                // rather than awaited.
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => OnUnhandledException(sender, e); //Non-UI thread exception
                TaskScheduler.UnobservedTaskException += (sender, e) => OnUnobservedTaskException(sender, e); //Async non-UI thread exception
                // Handled is set before the await because the dispatcher reads it when the handler
                // returns at its first await, not when the async work completes.
                Dispatcher.UIThread.UnhandledException += async (sender, e) =>
                {
                    // Mark the exception as handled immediately to prevent application crash
                    e.Handled = true;
                    
                    // Handle the exception asynchronously without blocking the UI thread
                    await OnUIThreadUnhandledException(sender, e);
                };
                // Loads the XAML-declared resources and styles into this instance; the handlers
                // above are already attached by this point.
                AvaloniaXamlLoader.Load(this);
            }
            catch (Exception)
            {
                throw;
            }
        }

        [Conditional("DEBUG")]
        private void InitializeDebugLogger()
        {
        }

        private static bool IsProduction()
        {
            return true;
        }

        /// <summary>
        /// Declared async void because it overrides a void framework callback, so exceptions
        /// rethrown after an await go to the captured synchronization context instead of to a
        /// caller.
        /// </summary>
        public override async void OnFrameworkInitializationCompleted()
        {
            SplashWindow? splashWindow = null;
            
            try
            {
                // Show splash window immediately without waiting for host
                splashWindow = new SplashWindow();
                splashWindow.Show();
                
                // Force UI update and wait for render
                await Dispatcher.UIThread.InvokeAsync(() => 
                {
                    // Awaiting a Render-priority dispatcher job yields the UI thread long enough
                    // for the splash to be laid out and drawn before the host is built.
                    splashWindow.Cursor = Avalonia.Input.Cursor.Default; // Force cursor update
                }, DispatcherPriority.Render);
                
                // Allow extra time for splash to render on slow systems
                await Task.Delay(100);

                // Every later step reads GlobalHost.Services, so nothing below may run before this
                // completes.
                await InitGlobalHost();

                // Parsed before the services are initialized, because later code such as
                // RunTaskbarUpdater reads IStartupArguments (for example IsWinPE).
                InitStartupArguments(GlobalHost.Services);

                // Until this runs, __Logger is null, and Log calls go to whatever Log.Logger held
                // before.
                InitLogger();

                InitServices(GlobalHost.Services);

                LogWithDefaultLogger("Before init Error services");

                // GetService returns null if the type is not registered, in which case the
                // exception handlers keep using their Log.Fatal fallback.
                __ErrorsHandlingService = GlobalHost.Services.GetService<ErrorsHandlingService>();

                var dbContext = GlobalHost.Services.GetService<SelmeZa.Infrastructure.Services.LiteDB.DatabaseContext>();
                if (dbContext != null)
                {
                    // Only a stored IsDarkMode of false changes the theme; when it is true, the
                    // theme already loaded is left as is.
                    var settings = dbContext.ApplicationSettings.FindLastOrCreate();
                    if (!settings.IsDarkMode)
                    {
                        MoonAvaloniaTheme.SwitchTheme(ThemeVariant.Light);
                    }
                }
                
                // Resolved with GetService, so it is null if unregistered, and SetWindow below
                // would then throw into the catch block.
                var windowStateService = GlobalHost.Services.GetService<WindowStateService>();

                __Logger.LogInformation("App is starting...");
                
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    // Set up shutdown handler to close host when main window closes
                    desktop.Exit += async (sender, e) =>
                    {
                        // Errors during stop or dispose are swallowed so that application exit is
                        // never blocked by host shutdown.
                        try
                        {
                            // Stop the host gracefully
                            await GlobalHost.StopAsync(TimeSpan.FromSeconds(5));
                            
                            // Dispose the host
                            if (GlobalHost is IAsyncDisposable asyncDisposable)
                            {
                                // Async disposal is preferred when the host supports it, so
                                // services with async cleanup are released properly.
                                await asyncDisposable.DisposeAsync();
                            }
                            else
                            {
                                GlobalHost.Dispose();
                            }
                            
                            GlobalHost = null!;
                        }
                        catch { }
                    };

                    MainWindow mainWindow = new MainWindow();
                    desktop.MainWindow = mainWindow;
                    // The window is handed to the shared WindowStateService before it is shown, so
                    // other services can reach it from its first frame.
                    windowStateService.SetWindow(mainWindow);
                    // After showing the window, the taskbar updater starts and the splash closes
                    // following a short delay, so the screen is never empty between the two
                    // windows.
                    desktop.MainWindow.Show();

                    // Update windows taskbar events
                    RunTaskbarUpdater(mainWindow);

                    // Small delay to ensure main window is visible before closing splash
                    await Task.Delay(100);
                    
                    // Close splash window after main window is shown
                    splashWindow.Close();
                }
                else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
                {
                    singleView.MainView = new SelmeZa.UI.Views.Dashboard.DashboardView();
                }

                base.OnFrameworkInitializationCompleted();

                // VersionHandler.Version is passed as a structured property instead of being
                // formatted into the message text.
                __Logger.LogInformation("App is started. Version: {Version}", SelmeZa.Infrastructure.Updater.VersionHandler.Version);

                // Runs last so collecting system information does not delay the main window.
                await LogRuntimeMetricsAsync(__Logger);
            }
            catch (Exception ex)
            {
                // The static Serilog logger is used because __Logger may not be assigned yet if
                // the failure happened early.
                Log.Fatal(ex, "Framework initialization failed");
                splashWindow?.Close();
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime failedDesktop)
                {
                    failedDesktop.Shutdown();
                }
                // The error is rethrown after the desktop lifetime is told to shut down, so the
                // failure is still surfaced.
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Creates and starts the global application host.
        /// Called after the splash window is shown.
        /// </summary>
        private async Task InitGlobalHost()
        {
            // Build may be slow, so it runs on the thread pool to keep the splash responsive;
            // StartAsync then runs the hosted services' startup.
            var hostBuilder = CreateHostBuilder();

            // Build host on background thread and start it asynchronously
            var host = await Task.Run(() => hostBuilder.Build());
            await host.StartAsync();

            GlobalHost = host;

            // Publishes the provider to static lookups used by code that cannot take constructor
            // injection, such as LaunchTaskbarUpdater and InitServices.
            ApplicationServiceLocator.Services = GlobalHost.Services;
        }

        /// <summary>
        /// Replaces the global Serilog logger with one configured from the directories service and
        /// the UI client type, then caches the typed ILogger&lt;App&gt; from the container.
        /// </summary>
        private void InitLogger()
        {
            // Create Serilog logger without DI for early binding
            Log.Logger = SerilogConfiguration.GetSerilogLogger(GlobalHost.Services.GetService<SelmeZa.Common.Interfaces.IDirectoriesService>(), ClientType.UI);

            // Initialize default Microsoft logging for external components
            var loggerFactory = GlobalHost.Services.GetService<ILogger<App>>();
            __Logger = loggerFactory;
        }

        private void RunTaskbarUpdater(MainWindow mainWindow)
        {
            // GetService may return null here, and the IsWinPE check below assumes arguments were
            // registered and parsed.
            var args = GlobalHost.Services.GetService<IStartupArguments>();

            // Skip taskbar updater in WinPE mode
            if (args.IsWinPE)
            {
                __Logger.LogInformation("Taskbar updater is disabled in WinPE environment.");
            }
            else
            {
                LaunchTaskbarUpdater(mainWindow);
            }
        }

        /// <summary>
        /// Starts a detached loop that never ends on its own. Every three seconds it posts a
        /// taskbar update to the UI thread, and it stops only when an exception escapes, which is
        /// logged as a warning.
        /// </summary>
        private static void LaunchTaskbarUpdater(Avalonia.Controls.Window window)
        {
            // Run windows taskbar updater
            _ = Task.Run(async () =>
            {
                try
                {
                    Win32AppWindowFeatures win32Window = new Win32AppWindowFeatures(window);

                    // Update taskbar progress
                    var procService = ApplicationServiceLocator.Services.GetRequiredService<IRunningProcessesService>();
                    var uiService = ApplicationServiceLocator.Services.GetRequiredService<IUIThreadService>();
                    while (true)
                    {
                        uiService.PostInUIThread(() =>
                        {
                            // A known progress value is shown only when at least one running
                            // process reports known progress; otherwise the taskbar bar is
                            // cleared.
                            if (procService.GetRunningProcesses().Any(p => p.Statistics.IsProgressKnown))
                            {
                                // The value is raised to at least 1, so a TotalProgress of 0 still
                                // draws a visible sliver (1 of 100), while 57 shows 57 of 100.
                                var progress = Math.Max(1, procService.TotalProgress);
                                win32Window.SetTaskBarProgressBarState(TaskBarProgressBarState.Normal);
                                win32Window.SetTaskBarProgressBarValue(progress, 100);
                            }
                            else
                            {
                                win32Window.SetTaskBarProgressBarState(TaskBarProgressBarState.None);
                                // State None with value 0 of 0 removes the progress indicator from
                                // the taskbar button.
                                win32Window.SetTaskBarProgressBarValue(0, 0);
                            }
                        });
                        await Task.Delay(3000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Windows Taskbar updater stopped working");
                }
            });
        }

        /// <summary>
        /// Registers every layer of the app into a single container; the host is built later on a
        /// background thread by InitGlobalHost.
        /// </summary>
        private static HostApplicationBuilder CreateHostBuilder()
        {
            // The process command line is passed in so the host's configuration can read
            // command-line values.
            var builder = Host.CreateApplicationBuilder(Environment.GetCommandLineArgs());
            var services = builder.Services;

            // MS Logging
            services.AddLogging(config => config.ClearProviders().AddSerilog(dispose: false));

            // Infrastructure services
            services.AddTransient<ViewLocator>();

            // Infrastructure services
            services.AddInfrastructure();

            // View models
            services.AddViews();
            services.AddViewModels();
            services.AddUIServices();

            // BL services
            services.AddBL();

            // UI helpers
            services.AddHelpers();

            // Common
            services.AddCommonServices();
            services.AddCommonValidators();

            // Localization
            services.AddLocalization(options => options.ResourcesPath = "Properties");

            // Window state service (singleton to share across the application)
            services.AddSingleton<WindowStateService>();
            
            // Client resolver (singleton for UI operations)
            services.AddSingleton<IClientResolver, UIClientResolver>();
            // Registered as a single instance, so every consumer shares one CloseService.
            services.AddSingleton<CloseService>();

            // User service
            services.AddUser();

            // Middleware services (HTTP client)
            services.AddMiddlewareServices();

            // Telemetry (shared client telemetry service)
            services.AddTelemetryBL();

            // Wrappers
            services.AddWrappers();

            return builder;
        }

        /// <summary>
        /// Order matters here: WinPE resources are extracted first so they are already on disk when
        /// the startup and shutdown services initialize.
        /// </summary>
        private void InitServices(IServiceProvider services)
        {
            // Extract WinPE resources early so they're available immediately
            var winPEResourceService = services.GetRequiredService<WinPEResourceService>();
            winPEResourceService.InitializeWinPEResources();

            ApplicationServiceLocator.GetService<AttachedProperties>().Initialize();

            // Adds the container-built ViewLocator to the application's data templates, so views
            // are chosen through DI instead of being constructed directly.
            DataTemplates.Add(services.GetRequiredService<ViewLocator>());

            services.GetService<IStartupService>().Init();

            services.GetService<IShutdownComputerService>().Init();
        }

        private void InitStartupArguments(IServiceProvider services)
        {
            IStartupArguments startupArguments = services.GetService<IStartupArguments>()!;

            string[] initArgs = Environment.GetCommandLineArgs();
            // Merges the raw command line with defaults that depend on whether the process is
            // running under WinPE, then hands the result to the shared IStartupArguments instance.
            var arguments = WinPEStartupArguments.WithDefaults(initArgs, WinPEService.IsWinPEEnvironment());
            startupArguments.ParseArguments(arguments);
        }

        #region Exception handling
        /// <summary>
        /// Sets Handled again so the exception stays suppressed even if the handler is invoked
        /// directly; any failure while reporting is logged rather than rethrown.
        /// </summary>
        private async Task OnUIThreadUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Mark as handled immediately to prevent application crash
                e.Handled = true;

                if (__ErrorsHandlingService != null)
                {
                    await __ErrorsHandlingService.ProcessUnhandledException(e.Exception);
                }
                else
                {
                    Log.Fatal($"OnUIThreadUnhandledException. Can't collect data. Error =>{e.Exception}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed handling UI thread unhandled exception");
            }
        }

        private async Task OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // Marking the exception observed stops the runtime from escalating it once the
                // faulted task is finalized.
                e.SetObserved();

                if (__ErrorsHandlingService != null)
                {
                    await __ErrorsHandlingService.ProcessUnobservedTaskException(e.Exception);
                }
                else
                {
                    Log.Fatal($"OnUnobservedTaskException. Can't collect data. Error =>{e.Exception}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed handling UnobservedTaskException");
            }
        }

        /// <summary>
        /// ExceptionObject is not always an Exception, in which case the `as` cast passes null to
        /// the error service.
        /// </summary>
        private async Task OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (__ErrorsHandlingService != null)
                {
                    await __ErrorsHandlingService.ProcessUnhandledException(e.ExceptionObject as Exception);
                }
                else
                {
                    // This logs the event arguments themselves, not the exception object.
                    Log.Fatal($"OnUnhandledException. Can't collect data. Error =>{e}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed handling AppDomain.UnhandledException");
            }
        }

        /// <summary>
        /// Safe to call before InitLogger has run; messages sent earlier are dropped.
        /// </summary>
        private void LogWithDefaultLogger(string message)
        {
            if (__Logger == null)
                return;

            __Logger.LogInformation(message);
        }
        #endregion

        /// <summary>
        /// Each section has its own try, so a failure in system info still lets runtime metrics be
        /// logged; both are skipped when ISystemInfoService is not registered.
        /// </summary>
        private static async Task LogRuntimeMetricsAsync(ILogger<App> logger)
        {
            // Log system info and runtime metrics at startup
            var systemInfoService = ApplicationServiceLocator.Services.GetService<ISystemInfoService>();
            if (systemInfoService != null)
            {
                try
                {
                    var sysInfo = await systemInfoService.GetSystemInfoAsync();
                    logger.LogInformation("=== System Information ===");
                    logger.LogInformation("OS Version: " + sysInfo.OsVersion);
                    logger.LogInformation("OS Architecture: " + sysInfo.OsArchitecture);
                    logger.LogInformation(".NET Version: " + sysInfo.DotNetVersion);
                    logger.LogInformation("Machine Name: " + sysInfo.MachineName);
                    logger.LogInformation("Processor: " + sysInfo.ProcessorName);
                    logger.LogInformation($"Processor Cores: {sysInfo.ProcessorCores}");
                    logger.LogInformation($"Total Memory: {sysInfo.TotalMemoryMb:N0} MB");
                    logger.LogInformation($"Total Disk Space -  app: {sysInfo.AppDriveTotalSpaceMb:N0} MB");
                    logger.LogInformation($"Free Disk Space  -  app: {sysInfo.AppDriveFreeSpaceMb:N0} MB");
                    logger.LogInformation($"Free Disk Space  - boot: {sysInfo.BootDriveFreeSpaceMb:N0} MB");
                }
                catch (Exception sysInfoEx)
                {
                    // A failure here is recorded at Information level through the typed logger and
                    // does not stop startup.
                    logger.LogInformation($"Failed to log system info: {sysInfoEx}");
                }

                try
                {
                    var metrics = await systemInfoService.GetRuntimeMetricsAsync();
                    logger.LogInformation("=== Runtime Metrics ===");
                    logger.LogInformation(
                        $"Free RAM: {metrics.AvailableMemoryMb:N0} MB  " +
                        $"Used RAM: {metrics.UsedMemoryMb:N0} MB  " +
                        $"Working Set: {metrics.WorkingSetMb} MB  " +
                        $"GC Memory: {metrics.GcMemoryMb} MB");
                    logger.LogInformation("========================");
                }
                catch (Exception ex)
                {
                    // Unlike the system-info failure above, this one goes to the static Serilog
                    // logger at Error level.
                    Log.Logger.Error(ex, "Failed to log runtime metrics");
                }
            }
        }
    }
}
