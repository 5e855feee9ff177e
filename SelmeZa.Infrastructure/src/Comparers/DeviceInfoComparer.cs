using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Comparers;

/// <summary>
/// Compares drives by identity (path, number, model, serial, size, bus); the lock state and the
/// partition list are compared only when asked for.
/// </summary>
public sealed class DeviceInfoComparer : IEqualityComparer<DeviceInfo>
{
    private readonly bool __CompareLock;
    private readonly bool __ComparePartitions;

    public DeviceInfoComparer(bool compareLock, bool comparePartitions)
    {
        __CompareLock = compareLock;
        __ComparePartitions = comparePartitions;
    }

    public bool Equals(DeviceInfo x, DeviceInfo y)
    {
        if (ReferenceEquals(x, y))
            return true;
        if (x is null || y is null)
            return false;

        return x.DevicePath == y.DevicePath
               && x.DeviceNumber == y.DeviceNumber
               && x.SystemId == y.SystemId
               && x.Model == y.Model
               && x.Serial == y.Serial
               && x.SizeInBytes == y.SizeInBytes
               && x.BusType == y.BusType
               && (!__CompareLock || (x.LockState == y.LockState && x.SecurityLock == y.SecurityLock))
               && (!__ComparePartitions || (x.Partitions ?? []).SequenceEqual(y.Partitions ?? []));
    }

    public int GetHashCode(DeviceInfo obj)
    {
        return HashCode.Combine(obj.DevicePath, obj.SystemId, obj.Model, obj.Serial, obj.SizeInBytes);
    }
}
