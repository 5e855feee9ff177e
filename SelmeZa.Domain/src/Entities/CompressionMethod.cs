/*
 * Compression choices; NO_COMPRESSION is 0, so an unset value means none.
 */
namespace SelmeZa.Domain.Entities;

public enum CompressionMethod
{
    NO_COMPRESSION,
    ZLIB,
    ZSTD
}
