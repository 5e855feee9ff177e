/*
 * Holds a byte window; EndOffset is offset plus count, e.g. 100 and 50 give 150.
 */
namespace SelmeZa.Common.Interfaces.Process;

public record RangeSettings
{
    /// <summary> Bytes to read</summary>
    public long BytesCount { get; init; }
    public long ByteOffset { get; init; }
    public long EndOffset => ByteOffset + BytesCount;
    public bool IsDiskRangedChanged { get; init; }
}
