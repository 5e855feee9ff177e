/*
 * Registers the infrastructure services for a Microsoft.Extensions.DependencyInjection container,
 * almost all of them as singletons. The registrations cover device access, erase, SMART, storage,
 * updater, logging, telemetry and HTTP clients. AddInfrastructure first runs RegisterDatabase,
 * which calls AddDataBase. Every repository is therefore a property of one shared DatabaseContext,
 * built lazily from the LiteDB factory the first time any of them is resolved. AddUser and
 * AddMiddlewareServices are separate entry points the host calls on its own, and the last of these
 * sets up two named HTTP clients restricted to TLS 1.2 and 1.3.
 */
using LiteDB;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Services;
using SelmeZa.Infrastructure.Interfaces.DB;
using SelmeZa.Infrastructure.Services;
using SelmeZa.Infrastructure.Services.Devices;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Details;
using SelmeZa.Infrastructure.Services.Devices.Erase;
using SelmeZa.Infrastructure.Services.Devices.Erase.FormatNvm;
using SelmeZa.Infrastructure.Services.Devices.Erase.Sanitize;
using SelmeZa.Infrastructure.Services.Devices.Erase.SecureErase;
using SelmeZa.Infrastructure.Services.Devices.Recovery;
using SelmeZa.Infrastructure.Services.Emulators;
using SelmeZa.Infrastructure.Services.Helpers;
using SelmeZa.Infrastructure.Services.LiteDB;
using SelmeZa.Infrastructure.Services.Partitions;
using SelmeZa.Infrastructure.Services.Platform;
using SelmeZa.Infrastructure.Services.Wrappers;
using SelmeZa.Infrastructure.Updater;
using SelmeZa.Infrastructure.Updater.Checker;
using SelmeZa.Infrastructure.Updater.Downloader;
using SelmeZa.Infrastructure.Updater.Fetcher;
using SelmeZa.Infrastructure.Services.Network;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using System;
using System.Net.Security;
using System.Net.Http;

namespace SelmeZa.Infrastructure
{
    public static class DependencyInjection
    {
        /// <summary>
        /// Registrations are only recorded here and nothing is built yet. Factory lambdas below run
        /// when their service is first resolved, so they can depend on services registered later in
        /// this method.
        /// </summary>
        public static IServiceCollection AddInfrastructure(this IServiceCollection services)
        {
            // Runs first so DatabaseContext and the factory it needs exist before any repository
            // lambda, here or further down, asks for them. Calling AddDataBase again elsewhere
            // would add second registrations, and a single GetService call would then return the
            // last one.
            RegisterDatabase(services);

            // WinAPI Based Services
            services.AddSingleton<IDeviceOperation, WinDeviceOperationService>();
            services.AddSingleton<IFileOperation, WinFileOperationService>();
            services.AddSingleton<IHashManager, WinHashManager>();

            // WMI Based Services
            services.AddSingleton<IDeviceService, DeviceService>();
            services.AddSingleton<IDeviceCacherService, DeviceCacherService>();
            services.AddSingleton<IDirectoriesService, DirectoriesService>();

            services.AddSingleton<IEmulatorService, DeviceEmulatorService>();
            services.AddSingleton<ISetupApiService, SetupApiService>();

            // Drives services
            services.AddSingleton<Services.Devices.VMDevicesService>();
            // Concrete classes registered without an interface, such as this one and the ATA
            // services below, can only be injected by their class type.
            services.AddSingleton<DriveAccess>();

            // ATA services
            services.AddSingleton<Services.Devices.AtaSmartService>();
            services.AddSingleton<Services.Devices.AtaHealthLogService>();
            services.AddSingleton<Services.Devices.SeagateFarmService>();
            services.AddSingleton<Services.Devices.AtaMaxAddressService>();
            services.AddSingleton<Services.Devices.AtaDriveFamilyService>();


            // Base Services
            services.AddSingleton<IFileInfoService, FileInfoService>();
            services.AddSingleton<IDeviceLockService, DeviceLockService>();
            services.AddSingleton<IDeviceMountService, DeviceMountService>();
            services.AddSingleton<IRemovableMediaService, RemovableMediaService>();
            services.AddSingleton<IDiskOnlineStateService, DiskOnlineStateService>();
            services.AddSingleton<IDrivePowerService, DrivePowerService>();
            services.AddSingleton<ISpaceDataChecker, SpaceDataChecker>();
            services.AddSingleton<ISanitizeService, SanitizeService>();

            // Must stay singleton so every consumer within a session sees the same instance.
            services.AddSingleton<IUnreadableDrives, HeldOpenUnreadableDrives>();
            services.AddSingleton<IFirmwareErasingDrives, MutexFirmwareErasingDrives>();

            // A single shared instance, so whatever it stores lasts for the life of the container
            // and is visible to every consumer.
            services.AddSingleton<DriveRouteStore>();

            // Services
            services.AddSingleton<IFormatNvmService, FormatNvmService>();
            services.AddSingleton<ISecureEraseService, SecureEraseService>();
            services.AddSingleton<IAtaUnlockService, AtaUnlockService>();
            services.AddSingleton<IEraseModeAvailabilityService, EraseModeAvailabilityService>();

            // Drive access gate for compute-only operations (Check S.M.A.R.T./Temperature).
            services.AddSingleton<DriveAccessGate>();

            // BlockingCommandGuard registers against the same DriveAccessGate instance so
            // workflow command guards and SMART/vendor probes share one per-host-device gate.
            services.AddSingleton<IBlockingCommandGuard>(provider =>
                provider.GetRequiredService<DriveAccessGate>());


            // Consumers that take IEnumerable<IDeviceDetailsProvider> receive the three providers
            // below in registration order (NVMe, USB, ATA). A plain IDeviceDetailsProvider
            // dependency gets only the last one, ATA.
            services.AddSingleton<IDeviceDetailsService, DeviceDetailsService>();

            services.AddSingleton<IDeviceDetailsProvider, NvmeDeviceDetailsProvider>();
            services.AddSingleton<IDeviceDetailsProvider, UsbDeviceDetailsProvider>();
            services.AddSingleton<IDeviceDetailsProvider, AtaDeviceDetailsProvider>();

            // Post-command drive-state reader, shared by every completed command.
            services.AddSingleton<IDriveStateReader, SelmeZa.Infrastructure.Services.Devices.Snapshots.DriveStateReader>();

            // Transient services get a new instance on every resolution. A singleton that injects
            // one of them keeps that one instance for its whole lifetime.
            services.AddTransient<IUnmountService, UnmountService>();

            // Database
            services.AddSingleton<IProcessesRepository, Services.LiteDB.ProcessesRepository>();

            services.AddSingleton<IZstdFileOpener, ZstdFileOpener>();

            services.AddSingleton<IFilesService, FilesService>();

            // Archive format detection and .zip handling (ZipService).
            services.AddSingleton<IZipService, Services.Zip.ZipService>();

            // Updater
            services.AddSingleton<IUpdateFetcher, RemoteUpdateJsonFetcher>();
            services.AddSingleton<ISignChecker, JsonSignChecker>();
            services.AddSingleton<IUpdateDownloader, FileUpdateDownloader>();
            services.AddSingleton<IApplicationUpdater, ApplicationUpdater>();

            // Logs
            services.AddSingleton<ICrashService, CrashService>();
            services.AddSingleton<IInformationService, InformationService>();

            // Middleware
            services.AddSingleton<IEncryptionService, EncryptionService>();
            services.AddSingleton<IEncryptionDetectionService, EncryptionDetectionService>();
            services.AddSingleton<IWebService, WebService>();
            services.AddSingleton<ISystemInfoService, SystemInfoService>();
            services.AddSingleton<IMiddlewareHealthChecker, MiddlewareHealthChecker>();
            // Transient like IUnmountService and IMutexService, so consumers holding it separately
            // do not share state.
            services.AddTransient<ICLIService, CLIService>();

            // Processes
            services.AddSingleton<IApplicationProcessMonitor, ApplicationProcessMonitor>();

            // Utils
            services.AddTransient<IMutexService, MutexService>();

            services.AddSingleton<IPreventSleepService, PreventSleepService>();

            // Windows
            services.AddSingleton<IRegistryService, RegistryService>();

            services.AddSingleton<IAppDataService, AppDataService>();
            services.AddSingleton<IAppDataSerializationService, AppDataSerializationService>();

            services.AddSingleton<AssemblyInfoService>();
            services.AddSingleton<EnvironmentVariableService>();

            services.AddSingleton<IBadBlockService, BadBlockService>();
            services.AddSingleton<IDeviceErrorRecoveryService, ResilientIOService>();
            services.AddSingleton<IDeviceObservationPauser, DeviceObservationPauser>();
            // The observer needs the host's IDeviceObservationActivator, which only the desktop app
            // registers. Elsewhere (the command line) it resolves to null, as an optional
            // dependency that is not there, so DriveSnapshotService still builds.
            services.AddSingleton<IDeviceObserverService>(provider =>
                provider.GetService<IDeviceObservationActivator>() is null
                    ? null
                    : ActivatorUtilities.CreateInstance<DeviceObserverService>(provider));
            services.AddSingleton<IStartupService, StartupService>();

            services.AddSingleton<IApplicationUpdateService, ApplicationUpdateService>();
            services.AddSingleton<IDigitalSignatureService, DigitalSignatureService>();

            // Partition formatting
            services.AddSingleton<IWinPEService, WinPEService>();
            services.AddSingleton<DiskPartFormatService>();
            services.AddSingleton<IDataSourceFormatProvider, WinDataSourceFormatProvider>();

            // Resilience
            services.AddSingleton<IResiliencePolicies, ResiliencePolicies>();

            // Application logs
            services.AddSingleton<IApplicationLogsService, ApplicationLogsService>();

            // System process helpers (chkdsk / tasklist availability + running-process detection)
            services.AddSingleton<ISystemProcessService, SystemProcessService>();

            // Network discovery and credential-resolution primitives
            services.AddSingleton<INetworkShareService, NetworkShareService>();
            services.AddSingleton<NetworkShareConnector>();

            // Each of these repositories is the matching property of the one DatabaseContext
            // singleton. Their instances share that context and its LiteDB database, and are not
            // built separately.
            services.AddSingleton<IDatabaseRepository<FeedbackForm>>((ctx) => ctx.GetRequiredService<DatabaseContext>().FeedbackForm);
            services.AddSingleton<IDriveSnapshotRepository>((ctx) => ctx.GetRequiredService<DatabaseContext>().DriveSnapshots);
            services.AddSingleton<IDriveNoteRepository>((ctx) => ctx.GetRequiredService<DatabaseContext>().DriveNotes);
            // FeedbackService can depend on the feedback repository registered just above, which
            // resolves through DatabaseContext.
            services.AddSingleton<IFeedbackService, FeedbackService>();

            // Runs last and returns the same collection, so AddInfrastructure can be chained with
            // the other extension methods.
            AddTelemetry(services);
            return services;
        }


        /// <summary>
        /// Public, so a host can register only the database layer without the rest of
        /// AddInfrastructure.
        /// </summary>
        public static IServiceCollection AddDataBase(this IServiceCollection services)
        {
            services.AddSingleton<ILiteDbFactory, LiteDbFactory>();
            // DatabaseContext has no factory lambda, so the container builds it once through its
            // constructor, which may take the ILiteDbFactory registered on the line above.
            services.AddSingleton<DatabaseContext>();
            return services;
        }

        private static void RegisterDatabase(IServiceCollection services)
        {
            services.AddDataBase();

            // Register IDatabaseCollection implementations
            services.AddSingleton<ITelemetryRepository>(provider => provider.GetRequiredService<DatabaseContext>().Telemetry);
            // Telemetry and settings repositories come from the same DatabaseContext instance, and
            // resolving either one creates that context if it does not exist yet.
            services.AddSingleton<IApplicationSettingsRepository>(provider => provider.GetRequiredService<DatabaseContext>().ApplicationSettings);
        }

        /// <summary>
        /// Kept apart from AddInfrastructure, so IUserIdentityService exists only in hosts that
        /// call this method.
        /// </summary>
        public static IServiceCollection AddUser(this IServiceCollection services)
        {
            services.AddSingleton<IUserIdentityService, UserIdentityService>();
            return services;
        }

        public static IServiceCollection AddMiddlewareServices(this IServiceCollection services)
        {
            // The client name is the same string as its base address.
            // IHttpClientFactory.CreateClient must be given that exact string, or it returns an
            // unconfigured client without this base address or handler.
            services.AddHttpClient("http://middleware.example:5000", httpClient =>
            {
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.BaseAddress = new Uri("http://middleware.example:5000");
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            }).ConfigurePrimaryHttpMessageHandler(CreateStrongTlsHandler);

            services.AddHttpClient("https://downloads.example", httpClient =>
            {
                // The headers set here are default headers, sent with every request made through
                // this named client.
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.BaseAddress = new Uri("https://downloads.example");
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                // Disable caching for update check requests
                httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true,
                    MustRevalidate = true
                };
            }).ConfigurePrimaryHttpMessageHandler(CreateStrongTlsHandler);

            // Must run after both AddHttpClient calls, because those calls register the factory's
            // filters. Removing them earlier would let the next AddHttpClient add them back. The
            // filters removed include the one with which Microsoft.Extensions.Http adds its
            // logging handlers, so handler pipelines built afterwards get none of them.
            services.RemoveAll<IHttpMessageHandlerBuilderFilter>();
            return services;
        }

        /// <summary>
        /// The factory calls this each time it builds a primary handler for either named client.
        /// Each call returns a new SocketsHttpHandler that only negotiates TLS 1.2 or TLS 1.3, so a
        /// server offering only older protocol versions fails the handshake.
        /// </summary>
        private static HttpMessageHandler CreateStrongTlsHandler()
        {
            return new SocketsHttpHandler
            {
                SslOptions = new SslClientAuthenticationOptions
                {
                    EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12 |
                                          System.Security.Authentication.SslProtocols.Tls13
                }
            };
        }

        /// <summary>
        /// The choice of implementation is made inside the factory lambda, so it is fixed once,
        /// when ITelemetryService is first resolved, and kept for the container's lifetime.
        /// </summary>
        private static IServiceCollection AddTelemetry(this IServiceCollection services)
        {
            services.AddSingleton<ITelemetryService>(provider =>
            {
                // IStartupArguments must be registered in the container by the time
                // ITelemetryService is resolved, or GetRequiredService throws
                // InvalidOperationException.
                var args = provider.GetRequiredService<IStartupArguments>();

                // ActivatorUtilities builds the chosen class and fills its constructor from the
                // provider, even though neither class is registered itself. For example,
                // TelemetryFileMode = true yields FileTelemetryService and false yields
                // TelemetryService.
                return args.TelemetryFileMode ? ActivatorUtilities.CreateInstance<FileTelemetryService>(provider) : ActivatorUtilities.CreateInstance<TelemetryService>(provider);
            });
            return services;
        }
    }

}
