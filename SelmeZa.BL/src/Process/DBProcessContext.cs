/*
 * Wraps the processes repository for the two kinds of database rows a job touches: device rows and
 * process rows. Device rows are looked up by NameId and created on first use. For drives, they are
 * refreshed from a quick device-info query, but only when the drive reports something known and
 * different. A job's row is added by AddNewProcess. IncrementTaskInDevicesInfo then bumps the
 * per-type counters on its source and target rows. Later progress is written through SaveState,
 * which hands CurrentProcessEntity to ProcessEntityStateSaver. A caller therefore sets
 * CurrentProcessEntity before saving state, or the saver receives null.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.DB;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.Imaging;
using SelmeZa.Domain.Enums;
using ProcessEntity = SelmeZa.Domain.Entities.DB.ProcessEntity;

namespace SelmeZa.BL.Process
{
    public class DBProcessContext
    {
        private readonly IProcessesRepository __ProcessesRepository;
        private readonly ILogger __Logger;
        private readonly IDeviceService __DeviceService;
        private readonly IFilesService __FilesService;
        private readonly ISettingsSerializer __SettingsSerializer;

        private readonly ProcessEntityStateSaver __ProcessStateSaver;

        /// <summary>
        /// Set by the caller. SaveState passes it through as it stands, including null.
        /// </summary>
        public ProcessEntity? CurrentProcessEntity { get; set; }

        public DBProcessContext(
            ILogger<DBProcessContext> logger,
            IProcessesRepository processesRepository,
            IDeviceService deviceService,
            IFilesService filesService,
            ISettingsSerializer settingsSerializer,
            ProcessEntityStateSaver processStateSaver)
        {
            __Logger = logger;
            __ProcessesRepository = processesRepository;
            __DeviceService = deviceService;
            __FilesService = filesService;
            __SettingsSerializer = settingsSerializer;
            __ProcessStateSaver = processStateSaver;
        }

        /// <summary>
        /// An id with no stored row counts as not restricted in either role, giving (false, false).
        /// </summary>
        public (bool RestrictedAsSource, bool RestrictedAsTarget) GetIsManuallyDisabled(DeviceId deviceId)
        {
            var deviceEntity = GetDeviceEntity(deviceId);
            return deviceEntity == null ? (false, false) : (deviceEntity.RestrictedAsSource, deviceEntity.RestrictedAsTarget);
        }

        /// <summary>
        /// A null id is logged and yields null without querying the repository. Otherwise the
        /// result is whatever the repository finds, which may also be null.
        /// </summary>
        public DeviceEntity? GetDeviceEntity(NameId? nameId)
        {
            if (nameId == null)
            {
                __Logger.LogInformation("Can't get data source entity. Input arg is null.");
                return null;
            }
            
            var result = __ProcessesRepository.FindDataSource(nameId);
            return result;
        }

        /// <summary>
        /// An existing row is refreshed from live device info before it is returned. A missing row
        /// is built and added, so a non-null id always yields an entity.
        /// </summary>
        public DeviceEntity? GetOrCreateDeviceEntity(NameId? nameId)
        {
            if (nameId == null)
            {
                __Logger.LogInformation("Can't get data source entity. Input arg is null.");
                return null;
            }

            var existingEntity = GetDeviceEntity(nameId);
            if (existingEntity != null)
            {
                UpdateFromDeviceInfo(existingEntity, nameId);
                return existingEntity;
            }

            return CreateSaveDeviceEntity(nameId);
        }

        /// <summary>
        /// Only DeviceId ids are refreshed. File ids and other NameId kinds keep their stored
        /// values.
        /// </summary>
        private void UpdateFromDeviceInfo(DeviceEntity entity, NameId nameId)
        {
            if (nameId is not DeviceId deviceId)
            {
                return;
            }

            var deviceInfo = DeviceInfoOf(deviceId);

            // Unknown types and an empty SystemId from the quick query are not treated as changes.
            // A drive that momentarily reports Unknown therefore never overwrites a type already
            // stored.
            var deviceTypeChanged = deviceInfo.DeviceType != DeviceType.Unknown
                && deviceInfo.DeviceType != entity.DeviceType;
            var busTypeChanged = deviceInfo.BusType != StorageBusType.Unknown
                && deviceInfo.BusType != entity.BusType;
            var systemIdChanged = deviceInfo.SystemId.HasText()
                && deviceInfo.SystemId != entity.LastSystemId;

            // The repository is written only if at least one of the three fields actually differs.
            if (!deviceTypeChanged && !busTypeChanged && !systemIdChanged)
            {
                return;
            }

            if (deviceTypeChanged)
            {
                entity.DeviceType = deviceInfo.DeviceType;
            }

            if (busTypeChanged)
            {
                entity.BusType = deviceInfo.BusType;
            }

            if (systemIdChanged)
            {
                entity.LastSystemId = deviceInfo.SystemId;
            }

            UpdateDataSource(entity);
        }

        private DeviceInfo DeviceInfoOf(DeviceId deviceId)
        {
            return __DeviceService.GetDeviceInfo(deviceId, GetDevicesRequest.QuickRequest);
        }

        /// <summary>
        /// Opens the source read-only just long enough to read its size, then disposes it in the
        /// finally block, even on failure. A file that does not exist, or an unsupported NameId
        /// kind, leaves ds null, so SizeInBytes is 0 and the row is still saved.
        /// </summary>
        private DeviceEntity CreateSaveDeviceEntity(NameId nameId)
        {
            var entity = new DeviceEntity
            {
                NameId = nameId.Representation
            };

            IDataSource<NameId>? ds = null;
            try
            {
                switch (nameId)
                {
                    case DeviceId device:
                        ds = __DeviceService.GetDisk(device, OpenMode.ReadOnly);

                        var deviceInfo = DeviceInfoOf(device);
                        entity.DeviceType = deviceInfo.DeviceType;
                        entity.BusType = deviceInfo.BusType;
                        entity.LastSystemId = deviceInfo.SystemId;
                        break;

                    // The when clause routes a missing file to the default branch, where it is
                    // logged as unsupported.
                    case FileId file when __FilesService.IsFileExist(file, false):
                        ds = __FilesService.OpenFile(file, OpenMode.ReadOnly);
                        break;

                    default:
                        __Logger.LogInformation("Unsupported NameId type: " + nameId.GetType().Name);
                        break;
                }

                entity.SizeInBytes = ds?.SizeInBytes ?? 0;
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the AddDataSource call below is skipped and
                // no row is added.
                __Logger.LogError($"Error creating data source for {nameId.Representation}: {ex.Message}");
                throw;
            }
            finally
            {
                ds?.Dispose();
            }

            __ProcessesRepository.AddDataSource(entity);

            __Logger.LogInformation($"Created and saved new DataSourceEntity with NameId: {nameId.Representation}");

            return entity;
        }

        public void SaveState(ProcessResult result, IProcessStatistics statistics, IWithSize? source, IWithSize? target)
        {
            // Forwards CurrentProcessEntity as it currently stands, together with the result,
            // statistics and sizes.
            __ProcessStateSaver.SaveState(CurrentProcessEntity, result, statistics, source, target);
        }

        public ProcessEntity? FindLastProcessBySourceAndTarget(Guid? sourceId, Guid? targetId, ProcessType type)
        {
            return __ProcessesRepository.FindLastProcessBySourceAndTarget(sourceId, targetId, type);
        }

        public ProcessEntity? FindProcessByGuid(Guid processGuid)
        {
            return __ProcessesRepository.FindProcessByGuid(processGuid);
        }

        /// <summary>
        /// A new job starts as Starting with progress 0, an empty hash and an empty speed graph, and
        /// DateStart in Unix seconds. Per-drive counters are not touched here; that is
        /// IncrementTaskInDevicesInfo.
        /// </summary>
        public ProcessEntity AddNewProcess<T>(DeviceEntity newSource, DeviceEntity newTarget, T settings, ProcessType type, ClientType clientType)
        {
            // Any failure while serializing settings or adding the row is logged at information
            // level and rethrown to the caller.
            try
            {
                var newProcessEntity = new ProcessEntity
                {
                    Source = newSource,
                    Target = newTarget,
                    Type = type,
                    DateStart = DateTimeOffset.Now.ToUnixTimeSeconds(),
                    Progress = 0,
                    Result = (int)ProcessStatus.Starting,
                    Settings = __SettingsSerializer.Serialize(settings),
                    Hash = "",
                    ClientType = clientType,
                    SpeedGraphEntity = new SpeedGraphEntity()
                };

                __ProcessesRepository.Add(newProcessEntity);

                __Logger.LogInformation("New process entity was added.");
                return newProcessEntity;
            }
            catch (Exception ex)
            {
                __Logger.LogInformation($"Can't add process entity. Error => {ex}");
                throw;
            }
        }

        /// <summary>
        /// Skips a missing source or target. Every process type sets LastTask, but only Clone,
        /// Backup, Restore and Erase raise a counter. Either way, the row is written through
        /// UpdateDataSource.
        /// </summary>
        private void SetDeviceInfoProcessInfo(ProcessEntity processEntity, DeviceEntity? deviceEntity)
        {
            if (deviceEntity == null)
            {
                return;
            }
            
            deviceEntity.LastTask = processEntity;
            
            switch (processEntity.Type)
            {
                case ProcessType.Clone:
                    deviceEntity.CloneCount += 1;
                    break;
                case ProcessType.Backup:
                    deviceEntity.BackupCount += 1;
                    break;
                case ProcessType.Restore:
                    deviceEntity.RestoreCount += 1;
                    break;
                case ProcessType.Erase:
                    deviceEntity.EraseCount += 1;
                    break;
            }
            
            UpdateDataSource(deviceEntity);
        }

        /// <summary>
        /// Replaces the stored settings with a fresh serialization and writes the whole entity
        /// back.
        /// </summary>
        public void UpdateProcessSettings<T>(ProcessEntity processEntity, T settings)
        {
            processEntity.Settings = __SettingsSerializer.Serialize(settings);
            __ProcessesRepository.Update(processEntity);
        }

        /// <summary>
        /// Source and target are each updated and saved separately through
        /// SetDeviceInfoProcessInfo.
        /// </summary>
        public void IncrementTaskInDevicesInfo(ProcessEntity processEntity)
        {
            SetDeviceInfoProcessInfo(processEntity, processEntity.Source);
            SetDeviceInfoProcessInfo(processEntity, processEntity.Target);
        }

        public void UpdateDataSource(DeviceEntity entity)
        {
            __ProcessesRepository.UpdateDataSource(entity);
        }

        public void DeleteProcess(Guid id)
        {
            __ProcessesRepository.Delete(id);
        }
    }
}
