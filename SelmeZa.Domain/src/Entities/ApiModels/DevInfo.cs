using SelmeZa.Domain.Enums;
using System.Collections.ObjectModel;

namespace SelmeZa.Domain.Entities.ApiModels;

/// <summary>
/// 硬件设备侦听的数据结构
/// </summary>
public sealed record DevInfo
{
    /// <summary>
    /// 设备类的GUID
    /// </summary>
    public Guid ClassGuid;

    /// <summary>
    /// 友好名称，优先返回该值
    /// </summary>
    public string? FriendlyName;

    /// <summary>
    /// 设备信息。为空时，驱动程序无法加载。
    /// </summary>
    public string? Driver;

    /// <summary>
    /// 硬件ID
    /// </summary>
    public string? HardwareId;

    /// <summary>
    /// 描述，无描述时，返回FriendlyName。
    /// </summary>
    public string? Description;

    /// <summary>
    /// 设备ID
    /// </summary>
    public string? DeviceId;

    /// <summary>
    /// 厂商ID。值不正确，无法读取该值时，返回0
    /// </summary>
    public string? VendorId;

    /// <summary>
    /// 生产者ID。值不正确，无法读取该值时，返回0
    /// </summary>
    public string? ProductId;

    /// <summary>
    /// 设备名称名称。若为空，返回0。若Location为IO接口卡，返回0x002F000F
    /// </summary>
    public string? PhysicalDeviceObjectName;

    /// <summary>
    /// Device instance identifier of the device interface. This is the unique identifier of Windows for a device instance in a series of devices.
    /// </summary>
    public int DevInst;

    /// <summary>
    /// 返回驱动程序硬件资源
    /// </summary>
    public ReadOnlyCollection<object>? Resources;

    /// <summary>
    /// USB设备容量
    /// </summary>
    public long SizeInBytes;

    /// <summary>
    /// 扇区大小
    /// GetDiskGeometry.Geometry.BytesPerSector
    /// </summary>
    public uint BytesPerSector;

    /// <summary>
    /// 可识别的分区或者是光驱相关信息。驱动器不可识别此信息时，返回Null。
    /// </summary>
    public IEnumerable<PartInfo>? RecognizedPartitions;

    /// <summary>
    /// 是否为系统硬盘
    /// </summary>
    public bool IsSystemDisk;

    /// <summary>
    /// 设备把操作锁定情况
    /// </summary>
    public SecurityLock SecurityLock;

    /// <summary>
    /// 型号
    /// </summary>
    public string? Model;

    /// <summary>
    /// 序列号
    /// </summary>
    public string? Serial;

    /// <summary>
    /// 存储总线类型
    /// </summary>
    public StorageBusType BusType;

    /// <summary>
    /// 设备类型
    /// </summary>
    public DeviceType DeviceType;

    /// <summary>
    /// 设备索引号
    /// </summary>
    public int DeviceNumber = -1;

    /// <summary>
    /// 能力擦除的设备操作模式
    /// </summary>
    public IReadOnlySet<EraseMode>? SupportedEraseModes;
}
