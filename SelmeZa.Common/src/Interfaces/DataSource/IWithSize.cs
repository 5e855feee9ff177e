/*
 * Exposes a byte size and clips I/O requests so they stay within it.
 */
namespace SelmeZa.Common.Interfaces.DataSource;

public interface IWithSize
{
    long SizeInBytes { get; }

    bool IsCompressed => false;
    long CompressedSize => SizeInBytes;
}

public static class IWithSizeExtensions
{
    public static (long offset, int count) CalculateIoBoundParameters(
        this IWithSize dataSource, long byteOffset, int byteCount, bool useSize = true)
    {
        // A negative offset shrinks the count by the overshoot; e.g. offset -10 with count 50
        // becomes offset 0 with count 40.
        if (byteOffset < 0)
        {
            byteCount += (int)byteOffset;
            byteOffset = 0;
        }
        if (byteCount < 0)
            byteCount = 0;

        // With useSize set, the count is trimmed to end at SizeInBytes and is never negative.
        if (useSize && byteOffset + byteCount > dataSource.SizeInBytes)
            byteCount = (int)System.Math.Max(0L, dataSource.SizeInBytes - byteOffset);

        return (byteOffset, byteCount);
    }
}
