using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SelmeZa.Domain.Entities.Snapshots;

namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Обобщённые детали одного накопителя.
/// Каждая группа данных (NVMe, ATA, SMART, USB, размещение на шине) заполняется
/// независимо и может отсутствовать.
/// </summary>
public sealed record DeviceDetails
{
    /// <summary>
    /// Доступность деталей по этому накопителю, общая для всех групп.
    /// </summary>
    public required DetailsAvailability Availability { get; init; }

    /// <summary>
    /// Причина ограниченной доступности деталей.
    /// </summary>
    public required LimitationReason LimitationReason { get; init; }

    /// <summary>
    /// Накопитель — устройство типа NVMe.
    /// </summary>
    public bool IsNvmeDevice { get; init; }

    public NvmeControllerInfo? NvmeController { get; init; }
    /// <summary>
    /// Defaults to an empty list rather than null, so Count-based checks work when no namespaces
    /// were read.
    /// </summary>
    public IReadOnlyList<NvmeNamespaceInfo> NvmeNamespaces { get; init; } = Array.Empty<NvmeNamespaceInfo>();
    public NvmeIdentifyData? NvmeIdentify { get; init; }
    public NvmeFeatureInfo? NvmeFeatures { get; init; }
    public NvmeHealthInfo? Health { get; init; }
    public SectorFormatInfo? SectorFormat { get; init; }

    /// <summary>
    /// Интерфейс подключения (USB/SATA/NVMe).
    /// </summary>
    public LinkInfo Link { get; init; } = LinkInfo.Unknown;

    /// <summary>
    /// Размещение устройства на шине; <see cref="DeviceLocation.Unknown"/>, когда
    /// оно не определено.
    /// </summary>
    public DeviceLocation? Location { get; init; } = DeviceLocation.Unknown;

    /// <summary>
    /// Атрибуты USB-моста от адаптера. Null, когда атрибутов нет.
    /// </summary>
    public UsbBridgeInfo? UsbBridge { get; init; }

    /// <summary>
    /// Сведения о USB-накопителе. Null — не USB-накопитель.
    /// </summary>
    public UsbStorageInfo? Usb { get; init; }

    /// <summary>
    /// Empty by default so HasSmartAttributes and IsUsbFlashDrive can read Count without a null
    /// check.
    /// </summary>
    public IReadOnlyList<SmartAttributeInfo> SmartAttributes { get; init; } = Array.Empty<SmartAttributeInfo>();
    /// <summary>
    /// Empty by default for the same reason; HasNvmeSmartAttributes relies on it.
    /// </summary>
    public IReadOnlyList<NvmeSmartAttributeInfo> NvmeSmartAttributes { get; init; } = Array.Empty<NvmeSmartAttributeInfo>();
    public AtaCapacityLimitInfo? AtaCapacityLimit { get; init; }
    public AtaDriveInfo? Ata { get; init; }
    /// <summary>
    /// Raw identify bytes. Record equality compares this array by reference, so two records holding
    /// equal bytes in separate arrays are not equal.
    /// </summary>
    public byte[]? AtaIdentify { get; init; }
    public long? AtaPowerOnHours { get; init; }
    public long? AtaHostWrittenBytes { get; init; }
    public long? AtaHostReadBytes { get; init; }
    public AtaHealthLogs? AtaLogs { get; init; }

    /// <summary>
    /// ATA Security: состояние Frozen.
    /// </summary>
    public bool IsSecurityFrozen { get; init; }

    /// <summary>
    /// ATA Security: накопитель заблокирован.
    /// </summary>
    public bool IsSecurityLocked { get; init; }

    public SeagateFarmCheck? SeagateFarm { get; init; }

    /// <summary>
    /// Более детальные данные ещё в процессе чтения.
    /// </summary>
    public bool IsReadingMore { get; init; }

    public DriveStateReading? Reading { get; init; }

    /// <summary>
    /// Only the NVMe health group is checked; ATA data and SMART attributes do not count toward
    /// this.
    /// </summary>
    public bool HasHealth => Health is not null;
    public bool HasSmartAttributes => SmartAttributes.Count > 0;
    public bool HasNvmeSmartAttributes => NvmeSmartAttributes.Count > 0;
    /// <summary>
    /// A missing capacity-limit group counts as not limited, so callers cannot tell "unknown" from
    /// "not limited" through this property.
    /// </summary>
    public bool IsCapacityLimited => AtaCapacityLimit?.IsLimited ?? false;
    /// <summary>
    /// Needs at least two namespaces; a drive with one or none reports false.
    /// </summary>
    public bool HasMultipleNamespaces => NvmeNamespaces.Count > 1;

    /// <summary>
    /// USB-накопитель без опознанного моста, не NVMe, без ATA-данных и без
    /// SMART-атрибутов.
    /// </summary>
    public bool IsUsbFlashDrive =>
        Usb is not null && !Usb.IsKnownBridge &&
        !IsNvmeDevice && Ata is null && !HasSmartAttributes;

    /// <summary>
    /// Создаёт детальную запись с одной известной причиной отсутствия.
    /// </summary>
    public static DeviceDetails Unavailable(LimitationReason reason) =>
        new() { Availability = DetailsAvailability.Unavailable, LimitationReason = reason };
}

/// <summary>
/// Размещение устройства на физической шине: вид подключения, координаты
/// bus/device/function, Hardware ID контроллера и номер порта.
/// </summary>
public sealed record DeviceLocation
{
    /// <summary>
    /// Required so every placement states its kind; the numeric coordinates default to zero when
    /// not set.
    /// </summary>
    public required LocationKind Kind { get; init; }

    /// <summary>
    /// Номер шины.
    /// </summary>
    public int BusNumber { get; init; }

    /// <summary>
    /// Номер устройства на шине.
    /// </summary>
    public int DeviceNumber { get; init; }

    /// <summary>
    /// Номер функции устройства.
    /// </summary>
    public int FunctionNumber { get; init; }

    /// <summary>
    /// Hardware ID контроллера (PCI\VEN_xxxx&amp;DEV_xxxx для устройств на PCI-шине).
    /// </summary>
    public string? HardwareId { get; init; }

    /// <summary>
    /// Номер порта на контроллере.
    /// </summary>
    public int PortNumber { get; init; }

    /// <summary>
    /// Shared default for an undetermined placement: Kind is Unknown, every number is zero and
    /// HardwareId is null. Records compare by value, so any other instance with those same values
    /// equals this one.
    /// </summary>
    public static readonly DeviceLocation Unknown = new() { Kind = LocationKind.Unknown };
}
