namespace SelmeZa.Common.Entities;

/// <summary>
/// Represents a fixed-sized sectored stream that extends <see cref="SectoredStream"/>.
/// </summary>
public class FixedSizeSectoredStream : SectoredStream
{

    /// <summary>
    /// Initializes a new instance of the <see cref="FixedSizeSectoredStream"/> class with the specified stream and sector size.
    /// </summary>
    /// <param name="stream">The underlying stream.</param>
    /// <param name="sectorSize">The size of each sector in bytes.</param>
    public FixedSizeSectoredStream(Stream stream, int sectorSize) : base(stream, sectorSize)
    {
    }

    /// <summary>
    /// Calculates the byte count based on the byte offset and requested byte count.
    /// </summary>
    /// <param name="byteOffset">The byte offset.</param>
    /// <param name="byteCount">The requested byte count.</param>
    /// <returns>The calculated byte count.</returns>
    protected override int CalculateByteCount(long byteOffset, int byteCount)
    {
        // Clips a read that would pass Length, e.g. Length 1000, offset 900, count 512 gives 100.
        if (byteOffset+byteCount > Length)
        {
            // An offset beyond Length gives 0.
            return (int)Math.Max(0, Length - byteOffset);
        }
        return byteCount;
    }
}
