/*
 * Bundles twelve services used by a process into one object: the constructor stores each argument
 * unchanged in a read-only property, with no null checks or other logic. A process takes them from
 * this single parameter instead of through a long constructor list. Nothing here is created or
 * disposed, so each service's lifetime stays with whoever supplied it.
 */
using SelmeZa.BL.Erase.Steps;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Common.Interfaces.Snapshots;

namespace SelmeZa.BL.Process
{
    /// <summary>
    /// Holds the shared dependencies for a process. Every property is get-only, so each value is
    /// fixed once the constructor has run.
    /// </summary>
    public class BaseProcessParam
    {
        public IProcessStatistics Statistics { get; }
        public IDeviceService DeviceService { get; }
        public IClientResolver ClientResolver { get; }
        public IRunningProcessesService RunningProcessesService { get; }
        public DBProcessContext DBProcessContext { get; }
        public ProcessSettingsValidator ProcessSettingsValidator { get; }
        public ISpeedStatisticsSerializer SpeedStatisticsSerializer { get; }
        public ISettingsSerializer SettingsSerializer { get; }
        public IBadBlockService BadBlockService { get; }
        public AlignmentService AlignmentService { get; }
        public IDriveSnapshotService DriveSnapshotService { get; }
        public EraseStepTimings EraseStepTimings { get; }

        /// <summary>
        /// Each argument is stored as given, so a null argument leaves that property null until a
        /// caller touches it.
        /// </summary>
        public BaseProcessParam(
            IProcessStatistics processStatistics,
            IDeviceService deviceService,
            IClientResolver clientResolver,
            IRunningProcessesService runningProcessesService,
            DBProcessContext dBProcessContext,
            ProcessSettingsValidator processSettingsValidator,
            ISpeedStatisticsSerializer speedStatisticsSerializer,
            ISettingsSerializer settingsSerializer,
            IBadBlockService badBlockService,
            AlignmentService alignmentService,
            IDriveSnapshotService driveSnapshotService,
            EraseStepTimings eraseStepTimings)
        {
            Statistics = processStatistics;
            DeviceService = deviceService;
            ClientResolver = clientResolver;
            RunningProcessesService = runningProcessesService;
            DBProcessContext = dBProcessContext;
            ProcessSettingsValidator = processSettingsValidator;
            SpeedStatisticsSerializer = speedStatisticsSerializer;
            SettingsSerializer = settingsSerializer;
            BadBlockService = badBlockService;
            AlignmentService = alignmentService;
            DriveSnapshotService = driveSnapshotService;
            EraseStepTimings = eraseStepTimings;
        }
    }
}
