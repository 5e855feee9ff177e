using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.ApiModels;

/// <summary>
/// 硬件设备侦听分区的数据结构
/// </summary>
/// <param name="DriveLetter">驱动器号</param>
/// <param name="FileSystem">文件系统</param>
/// <param name="StartOffset">起始位置</param>
/// <param name="FreeSpace">剩余空间</param>
/// <param name="TotalSpace">总空间</param>
/// <param name="VolumeName">卷标名</param>
/// <param name="PartitionType">分区类型</param>
public sealed record PartInfo(
    string DriveLetter,
    string FileSystem,
    ulong StartOffset,
    ulong FreeSpace,
    ulong TotalSpace,
    string VolumeName,
    PartitionType PartitionType);
