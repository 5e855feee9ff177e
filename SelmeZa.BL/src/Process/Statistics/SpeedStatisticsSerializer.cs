/*
 * Reads speed statistics from a deflate-compressed payload whose first decompressed byte is the
 * format version. Versions 2 and 3 share one reader and differ only in the multiplier passed to
 * it, while version 1 has its own reader.
 */
using System.IO.Compression;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Process.Statistics;

public partial class SpeedStatisticsSerializer : ISpeedStatisticsSerializer
{
    private const int MULTIPLIER_VERSION_2 = 1024 * 1024;
    private const int MULTIPLIER_VERSION_3 = 1024;
    /// <summary>
    /// This matches the highest version that Deserialize accepts.
    /// </summary>
    private static byte __Version = 3;

    public ISpeedStatistics Deserialize(byte[] data)
    {
        using var dataStream = new MemoryStream(data);
        using var gzipStream = new DeflateStream(dataStream, CompressionMode.Decompress);
        {
            Span<byte> versionB = stackalloc byte[1];
            gzipStream.Read(versionB);
            var version = versionB[0];
            // Any other version byte throws instead of being read with a guessed layout.
            return version switch
                   {
                       3     => DeserializeWithMultiplier(gzipStream, MULTIPLIER_VERSION_3),
                       2     => DeserializeWithMultiplier(gzipStream, MULTIPLIER_VERSION_2),
                       1     => DeserializeVersion1(gzipStream),
                       var _ => throw new Exception("Unsupported version")
                   };
        }
    }
}
