/*
 * Runs the application's startup sequence in a fixed order. It loads or creates the settings
 * record and adjusts it, either for WinPE or from app data. It then starts telemetry, finishes
 * post-update work, initializes the updater unless updates are ready, and finally starts device
 * observation. The settings entity loaded first decides whether telemetry monitoring is launched.
 */
using System.Threading.Tasks;

using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Infrastructure.Services.Platform;

namespace SelmeZa.Infrastructure.Services;

public class StartupService : IStartupService {
    
    private readonly IStartupArguments __StartupArguments;
    
    private readonly IApplicationUpdater __ApplicationUpdater;

    private readonly IApplicationSettingsRepository __ApplicationSettingsRepository;

    private readonly ITelemetryService __TelemetryService;

    private readonly IDeviceObserverService __DeviceObserverService;
    
    private readonly IAppDataService __AppDataService;

    private readonly EnvironmentVariableService __EnvironmentVariableService;

    private readonly IDeviceObservationActivator __DeviceObservationActivator;
    
    private readonly IApplicationUpdateService __ApplicationUpdateService;
    
    private readonly IWinPEService __WinPEService;
    
    public StartupService ( 
        IApplicationSettingsRepository applicationSettingsRepository,
        IStartupArguments startupArguments,
        IApplicationUpdater applicationUpdater,
        ITelemetryService telemetryService,
        IDeviceObserverService deviceObserverService,
        IAppDataService appDataService,
        EnvironmentVariableService environmentVariableService,
        IDeviceObservationActivator deviceObservationActivator,
        IApplicationUpdateService applicationUpdateService,
        IWinPEService winPEService
    ) {
        
        __StartupArguments = startupArguments;
        
        __ApplicationUpdater = applicationUpdater;
        
        __ApplicationSettingsRepository = applicationSettingsRepository;
        
        __TelemetryService = telemetryService;
        
        __DeviceObserverService = deviceObserverService;
        
        __AppDataService = appDataService;
        
        __EnvironmentVariableService = environmentVariableService;
        
        __DeviceObservationActivator = deviceObservationActivator;
        
        __ApplicationUpdateService = applicationUpdateService;
        
        __WinPEService = winPEService;
    }
    
    public void Init ( ) {
        
        ApplicationSettingsEntity applicationSettings = __ApplicationSettingsRepository.FindLastOrCreate ( );

        // In WinPE, telemetry is forced on and auto-updates off, overriding the stored values, and
        // app data is not read at all.
        if ( __WinPEService.IsRunningInWinPE ( ) ) {
            
            applicationSettings.IsTelemetryEnabled = true;
            
            applicationSettings.IsApplicationAutoUpdatesEnabled = false;
                        
            __ApplicationSettingsRepository.Update ( applicationSettings );
        }
        
        
        else {
            
            var appData = __AppDataService.GetAppData ( );
            
            // With no app data, the stored settings are left as they are and nothing is saved.
            if ( appData != null ) {

                applicationSettings.IsTelemetryEnabled = appData.IsTelemetryEnabled;
            
                // Task.Run starts the PATH update in the background; Init neither waits for it nor
                // sees its result.
                if ( appData.AddToSystemPath )
                    Task.Run ( ( ) => __EnvironmentVariableService.AddInstallDirectoryToPath ( ) );

                __ApplicationSettingsRepository.Update ( applicationSettings );
            }
        }
        
                
        // Telemetry is initialized before monitoring starts and before the update-success event
        // below, since both use it.
        __TelemetryService.Init ( );
        
        // Reads the flag from the local entity just adjusted, so the WinPE override or the
        // app-data value takes effect here.
        if ( applicationSettings.IsTelemetryEnabled ) __TelemetryService.LaunchMonitoring ( );
        
        
        // When startup arguments report Updated, the updater's cleanup runs and an
        // Application_Update_Success event is sent with no properties.
        if ( __StartupArguments.Updated ) {
            
            __ApplicationUpdater.Cleanup ( );
            
            __TelemetryService.FireEvent ( new TelemetryEvent ( "Application_Update_Success", properties: null ) );
        }
        
        
        // The updater is initialized only when the update service reports no ready updates.
        if ( !__ApplicationUpdateService.HasReadyUpdates ( ) ) __ApplicationUpdater.Init ( );


        // The activator is initialized before the observer service's Init call.
        __DeviceObservationActivator.Initialize ( );
        
        __DeviceObserverService.Init ( false, true );
        
    }
}
