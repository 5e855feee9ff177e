/*
 * Gathers the details of an ATA or SATA drive in two stages and returns them as one DeviceDetails
 * record. GetDetails opens the drive once and reads SMART, IDENTIFY, sector sizes and the health
 * log verdict, then builds a Limited result that can be handed to a callback before the slower
 * reads. It then reads capacity limits, the remaining health logs and FARM data through the same
 * handle. It returns a copy of the first result with those filled in and IsReadingMore cleared.
 * The Reading snapshot is rebuilt at each stage from whatever has been read so far.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Services.Devices.Access;
using SelmeZa.Infrastructure.Services.Devices.Snapshots;

using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices.Details
{
    // Reads the details of an ATA drive: IDENTIFY, SMART, health logs, capacity limits and FARM data.

    [SupportedOSPlatform("windows")]
    public class AtaDeviceDetailsProvider : IDeviceDetailsProvider
    {
        /// <summary>
        /// These services are used only inside GetDetails, and each of them is given the drive
        /// handle that driveAccess opens there.
        /// </summary>
        private AtaSmartService smartService;
        private AtaMaxAddressService maxAddressService;
        private DriveAccess driveAccess;
        private AtaHealthLogService healthLogService;
        private SeagateFarmService farmService;
        private ILogger logger;

        public AtaDeviceDetailsProvider(
            AtaSmartService smartService,
            AtaMaxAddressService maxAddressService,
            DriveAccess driveAccess,
            AtaHealthLogService healthLogService,
            SeagateFarmService farmService,
            ILogger<AtaDeviceDetailsProvider> logger
        )
        {
            this.smartService = smartService;
            this.maxAddressService = maxAddressService;
            this.driveAccess = driveAccess;
            this.healthLogService = healthLogService;
            this.farmService = farmService;
            this.logger = logger;
        }

        /// <summary>
        /// Unknown and SCSI bus types are accepted as well, so drives reported that way are still
        /// tried as ATA; whether they answer is settled in GetDetails.
        /// </summary>
        public bool CanHandle(StorageBusType busType) => busType is StorageBusType.Unknown or StorageBusType.Scsi or StorageBusType.Atapi or StorageBusType.Ata or StorageBusType.Sata;

        /// <summary>
        /// Same as the three-argument overload without a callback, so the caller receives only the
        /// finished result.
        /// </summary>
        public DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token)
            => GetDetails(deviceInfo, token, null);

        public DeviceDetails GetDetails(DeviceInfo deviceInfo, CancellationToken token, Action<DeviceDetails>? onFirstPart)
        {
            int deviceId = deviceInfo.DeviceNumber;
            // A negative device number returns before the cancellation check and before any drive
            // access.
            if (deviceId < 0) // No way to access the drive
            {
                return DeviceDetails.Unavailable(LimitationReason.IdentifyNotSupported);
            }

            token.ThrowIfCancellationRequested();

            DateTime readAt = DateTime.UtcNow;
            // The handle may be null, and then the IDENTIFY passport and the SMART reading stay
            // null too.
            var ataDrive = driveAccess.OpenAta(deviceInfo);
            var passport = ataDrive?.Passport;

            var smart = ataDrive is null ? null : smartService.ReadSmart(ataDrive);
            var smartAttributes = ToAttributes(smart);

            // Both sources must be missing to give up: SMART attributes without IDENTIFY still
            // lead to a limited result.
            if (smartAttributes.Count == 0 && passport is null)
            {
                logger.LogInformation("ATA Identify is not available for {Model}", deviceInfo.Model);

                // A drive which doesn't answer a command may still have been reported by the bus
                return DeviceDetails.Unavailable(LimitationReason.IdentifyNotSupported) with
                {
                    Reading = DriveStateReader.FromAta(deviceInfo, readAt, null, passport, smart, null, null)
                };
            }

            token.ThrowIfCancellationRequested();
            // Sector sizes are queried by device number through WinStorageAlignment rather than
            // through the ATA handle, so they can be present even without IDENTIFY.
            var sectorFormat = ReadSectorFormat(deviceId);

            // Without an IDENTIFY passport there is no parsed AtaDriveInfo, so the security flags
            // fall back to false and the link to unknown below.
            var ata = passport is { } found ? AtaDriveInfoParser.Parse(found.Identify) : null;

            if (ata is { IsAwaitingSpinUp: true })
            {
                // A drive in Power-Up In Standby stays marked as awaiting spin-up
                // unless IDENTIFY is complete and the drive reports it is not in standby.
                bool unanswered = AtaDriveInfoParser.IsIdentifyIncomplete(passport!.Value.Identify);
                // Standby is queried only when IDENTIFY is complete; an incomplete IDENTIFY leaves
                // the answer null.
                bool? inStandby = unanswered ? null : ataDrive!.IsInStandby();
                logger.LogDebug("Power-Up In Standby of {Model}: word 2 {SpecificConfiguration:X4}, IDENTIFY incomplete {IsIncomplete}, standby {IsInStandby}",
                                deviceInfo.Model,
                                passport!.Value.Identify.SpecificConfiguration,
                                unanswered,
                                inStandby);

                // The flag is cleared only for a complete IDENTIFY with a standby answer of false:
                // an incomplete IDENTIFY, a standby answer of true or a null answer all keep it
                // true.
                ata = ata with { IsAwaitingSpinUp = unanswered || inStandby != false };
            }

            // The verdict is read now so the first part already carries it; ReadRest later builds
            // on this same value.
            var healthLogs = ataDrive is null ? null : healthLogService.ReadVerdict(ataDrive);

            // This is the first part: availability is Limited and IsReadingMore is set when
            // IDENTIFY is present, so a receiver of onFirstPart can tell that more data follows.
            var result = new DeviceDetails
            {
                Availability = DetailsAvailability.Limited,
                LimitationReason = LimitationReason.None,
                IsNvmeDevice = false,
                SmartAttributes = smartAttributes,
                SectorFormat = sectorFormat,
                IsSecurityFrozen = ata?.IsSecurityFrozen ?? false,
                IsSecurityLocked = ata?.IsSecurityLocked ?? false,
                Ata = ata,
                AtaIdentify = passport?.Raw,
                AtaPowerOnHours = smart?.PowerOnHours,
                AtaHostWrittenBytes = smart?.HostWrittenBytes,
                AtaHostReadBytes = smart?.HostReadBytes,
                AtaLogs = healthLogs,
                Link = ToLink(ata),
                IsReadingMore = passport is not null,
                Reading = DriveStateReader.FromAta(deviceInfo, readAt, null, passport, smart, healthLogs, null)
            };

            if (ataDrive is null)
            {
                return result;
            }

            // The callback is invoked synchronously, so GetDetails does not go on to the slower
            // reads until it returns.
            if (onFirstPart is not null)
            {
                // Handed out before the rest is read
                onFirstPart(result);
            }

            // These three reads run one after another on the same open handle; only the FARM check
            // below combines their results.
            var capacity = maxAddressService.GetCapacityLimitInfo(ataDrive);
            var deviceStats = healthLogService.ReadRest(ataDrive, healthLogs);
            var generalPurpose = farmService.Read(ataDrive);

            // FARM data becomes a check only when it was read, and the check combines it with
            // IDENTIFY, the capacity limits and SMART.
            var seagate = generalPurpose is null ? null : SeagateFarmService.ToCheck(generalPurpose, passport!.Value.Identify, capacity, smart);

            // The with-expression copies the first part, so every value not listed here carries
            // over unchanged; the capacity limit gets a logical sector size of 0 when the sector
            // sizes couldn't be read.
            return result with
            {
                SeagateFarm = seagate,
                AtaCapacityLimit = capacity is null ? null : AtaCapacityLimitInfo.Create(capacity.CurrentMaxLba,
                                                                                         deviceInfo.SizeInBytes,
                                                                                         capacity.NativeMaxLba,
                                                                                         capacity.DcoMaxLba,
                                                                                         capacity.AccessibleMaxLba,
                                                                                         sectorFormat?.LogicalSectorSize ?? 0),
                AtaLogs = deviceStats,
                IsReadingMore = false,
                Reading = DriveStateReader.FromAta(deviceInfo, readAt, null, passport, smart, deviceStats, seagate)
            };
        }

        /// <summary>
        /// Only a drive which reports a SATA generation gets a SATA link, any other link is unknown.
        /// </summary>
        private static LinkInfo ToLink(AtaDriveInfo? ata)
        {
            // && binds tighter than ||, so Unknown is returned for a null drive or when both
            // generations are zero or below. For example, current 0 and max 3 still yields a SATA
            // link with current generation 0.
            if (ata is null || ata.CurrentSataGeneration <= 0 && ata.MaxSataGeneration <= 0)
            {
                return LinkInfo.Unknown;
            }

            return new LinkInfo
            {
                Kind = LinkKind.Sata,
                CurrentGeneration = ata.CurrentSataGeneration,
                MaxGeneration = ata.MaxSataGeneration
            };
        }

        private static SectorFormatInfo? ReadSectorFormat(int driveId)
        {
            // A failed query yields null rather than an assumed sector size.
            if (!Native.Storage.WinStorageAlignment.TryGetSectorSizes(driveId, out int logical, out int physical))
            {
                return null;
            }

            // A physical size of 0 falls back to the logical size, so logical 512 with physical 0
            // gives 512/512. This path always sets 4K format support and bridge reporting to
            // false.
            return new SectorFormatInfo
            {
                LogicalSectorSize = logical,
                PhysicalSectorSize = physical == 0 ? logical : physical,
                Supports4KFormat = false,
                IsReportedByBridge = false
            };
        }

        internal static IReadOnlyList<SmartAttributeInfo> ToAttributes(Native.ATA.SMART.AtaSmartReading? smart)
        {
            // A null reading gives an empty list, which GetDetails treats as having no SMART;
            // otherwise each attribute is copied in the reading's order.
            return smart?.Attributes.Select(it => new SmartAttributeInfo(
                it.Id,
                it.Name,
                it.Normalized,
                it.Worst,
                it.Threshold,
                it.RawValue,
                it.FormattedRawValue))
                .ToList() ?? [];
        }
    }
}
