/*
 * Builds the installer's service graph as a set of static, lazily created singletons.
 * InitializeServices first points the file logger at Installer.log in the application data Logs
 * folder. It then assigns a Lazy wrapper to each property. No service object exists until a caller
 * reads a property's Value, and that read in turn reads the Values of its dependencies, so one
 * access can build a whole chain of services. InitializeServices must run before any property is
 * read; later calls only log and return.
 */
using System;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Installer.Common;
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Interfaces;
using ProcessHelperService = SelmeZa.Installer.Helpers.ProcessHelperService;
using RegistryService = SelmeZa.Infrastructure.Services.RegistryService;

namespace SelmeZa.Installer.Services;

public static class ServicesProvider
{
    /// <summary>
    /// Set only after every property has been assigned, so a repeat call leaves the existing Lazy
    /// instances, and any services they already built, in place.
    /// </summary>
    private static bool __IsServicesInitialized;
    
    /// <summary>
    /// Every property holds null until InitializeServices assigns it, so reading Value earlier
    /// throws NullReferenceException. The Lazy(Func) constructor used below builds each value at
    /// most once, even when several threads read Value together.
    /// </summary>
    public static Lazy<NavigationService> NavigationService { get; private set; } = null!;
    public static Lazy<ApplicationInformationService> ApplicationInformationService { get; private set; } = null!;
    public static Lazy<ProcessHelperService> ProcessHelperService { get; private set; } = null!;
    public static Lazy<InstallService> InstallService { get; private set; } = null!;
    public static Lazy<UninstallService> UninstallService { get; private set; } = null!;
    public static Lazy<UpdateService> UpdateService { get; private set; } = null!;
    public static Lazy<ApplicationSettingsService> ApplicationSettingsService { get; private set; } = null!;
    public static Lazy<IDirectoriesService> DirectoriesService { get; private set; } = null!;
    public static Lazy<IWritableRegistryService> WritableRegistryService { get; private set; } = null!;
    public static Lazy<ProcessElevationService> ProcessElevationService { get; private set; } = null!;
    public static Lazy<WebService> WebService { get; private set; } = null!;
    public static Lazy<TelemetryService> TelemetryService { get; private set; } = null!;
    public static Lazy<IInformationService> InformationService { get; private set; } = null!;
    public static Lazy<IUserIdentityService> UserIdentityService { get; private set; } = null!;
    public static Lazy<IEncryptionService> EncryptionService { get; private set; } = null!;
    public static Lazy<IAppDataSerializationService> AppDataSerializationService { get; private set; } = null!;
    public static Lazy<CrashService> CrashService { get; private set; } = null!;
    public static Lazy<IConditionalLogger> ConditionalLogger { get; private set; } = null!;
    public static Lazy<DialogService> DialogService { get; private set; } = null!;
    public static Lazy<RunningProcessesService> RunningProcessesService { get; private set; } = null!;
    public static Lazy<EnvironmentVariableService> EnvironmentVariableService { get; private set; } = null!;
    public static Lazy<IRegistryService> RegistryService { get; private set; } = null!;
    public static Lazy<SystemInfoService> SystemInfoService { get; private set; } = null!;
    public static Lazy<ApplicationShutdownService> ApplicationShutdownService { get; private set; } = null!;
    public static Lazy<CommandLineOperationsService> CommandLineOperationsService { get; private set; } = null!;
    public static Lazy<ConsoleAttachmentService> ConsoleAttachmentService { get; private set; } = null!;
    
    public static void InitializeServices()
    {
        if (__IsServicesInitialized)
        {
            FileLogger.Log("Services already initialized");
            return;
        }

        // The logger is set up first, so the messages below and any logging done while services
        // are built go to this file.
        FileLogger.Initialize(System.IO.Path.Combine(Constants.AppDataPath, "Logs", "Installer.log"));
        
        // Assignment order does not settle dependency order: each factory reads the other static
        // properties only when it runs, which happens after this method has assigned all of them.
        ApplicationShutdownService = new Lazy<ApplicationShutdownService>(() => new ApplicationShutdownService());
        ConditionalLogger = new Lazy<IConditionalLogger>(() => new ConditionalLogger());
        ApplicationSettingsService = new Lazy<ApplicationSettingsService>(() => new ApplicationSettingsService());
        WebService = new Lazy<WebService>(() => new WebService());
        WritableRegistryService = new Lazy<IWritableRegistryService>(() => new WritableRegistryService());
        RegistryService = new Lazy<IRegistryService>(() => new RegistryService());
        // Shared dependencies are built once and the same instance is handed to every factory that
        // asks. For example, DirectoriesService and InstallService both receive the single
        // ApplicationSettingsService.
        DirectoriesService = new Lazy<IDirectoriesService>(() => new DirectoriesService(ApplicationSettingsService.Value));
        InformationService = new Lazy<IInformationService>(() => new Infrastructure.Services.InformationService(RegistryService.Value, DirectoriesService.Value));
        UserIdentityService = new Lazy<IUserIdentityService>(() => new Infrastructure.Services.UserIdentityService(ConditionalLogger.Value));
        EncryptionService = new Lazy<IEncryptionService>(() => new Infrastructure.Services.EncryptionService(ConditionalLogger.Value));
        AppDataSerializationService = new Lazy<IAppDataSerializationService>(() => new Infrastructure.Services.AppDataSerializationService(ConditionalLogger.Value));
        RunningProcessesService = new Lazy<RunningProcessesService>(() => new RunningProcessesService());
        EnvironmentVariableService = new Lazy<EnvironmentVariableService>(() => new EnvironmentVariableService(RegistryService.Value, InformationService.Value));
        // Built with four arguments, so it uses TelemetrySendTimings.Default. The crash, install,
        // uninstall and update services all receive this one instance.
        TelemetryService = new Lazy<TelemetryService>(() => new TelemetryService(WebService.Value, InformationService.Value, UserIdentityService.Value, EncryptionService.Value));
        ProcessHelperService = new Lazy<ProcessHelperService>(() => new ProcessHelperService());
        ProcessElevationService = new Lazy<ProcessElevationService>(() => new ProcessElevationService(ProcessHelperService.Value));
        ApplicationInformationService = new Lazy<ApplicationInformationService>(() => new ApplicationInformationService(DirectoriesService.Value, WritableRegistryService.Value));
        NavigationService = new Lazy<NavigationService>(() => new NavigationService());

        // InstallService takes this uninstall service as a dependency, so reading
        // InstallService.Value first constructs UninstallService and its nine dependencies.
        UninstallService = new Lazy<UninstallService>(() => new UninstallService(
            WritableRegistryService.Value,
            ProcessElevationService.Value,
            ApplicationInformationService.Value,
            ProcessHelperService.Value,
            TelemetryService.Value,
            ApplicationSettingsService.Value,
            AppDataSerializationService.Value,
            EnvironmentVariableService.Value,
            ApplicationShutdownService.Value
            ));

        InstallService = new Lazy<InstallService>(() => new InstallService(
            DirectoriesService.Value,
            WritableRegistryService.Value,
            ProcessHelperService.Value,
            UninstallService.Value,
            ApplicationInformationService.Value,
            ApplicationSettingsService.Value,
            TelemetryService.Value,
            AppDataSerializationService.Value
        ));

        UpdateService = new Lazy<UpdateService>(() => new UpdateService(
            DirectoriesService.Value,
            WritableRegistryService.Value,
            TelemetryService.Value
        ));

        CrashService = new Lazy<CrashService>(() => new CrashService(TelemetryService.Value));
        DialogService = new Lazy<DialogService>(() => new DialogService());
        SystemInfoService = new Lazy<SystemInfoService>(() => new SystemInfoService());
        ConsoleAttachmentService = new Lazy<ConsoleAttachmentService>(() => new ConsoleAttachmentService());
        // Reading CommandLineOperationsService.Value creates the install, uninstall and update
        // services together with everything they depend on, whichever operation the command line
        // then performs.
        CommandLineOperationsService = new Lazy<CommandLineOperationsService>(() => new CommandLineOperationsService(
            ApplicationShutdownService.Value,
            UninstallService.Value,
            UpdateService.Value,
            InstallService.Value,
            RunningProcessesService.Value,
            ConsoleAttachmentService.Value
            ));

        // If any line above threw, the flag stays false and a later call runs the whole setup
        // again.
        FileLogger.Log("Services initialized");
        __IsServicesInitialized = true;
    }
}
