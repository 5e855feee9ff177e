/*
 * Wraps an IFile as a zstd-compressed, append-only file whose reads return decompressed bytes at
 * any offset. The constructor picks the state: an empty file gets a compressor at offset zero, a
 * file ending in a size trailer takes its size from it, and any other file is decompressed once to
 * count bytes. Dispose closes the compressor and then appends a skippable frame holding the total
 * uncompressed size, so a later open skips the full scan. Reads use a DecompressionStream that is
 * rebuilt from offset zero whenever a read moves backwards.
 */
using System.Buffers.Binary;
using System.IO;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Devices;
using ZstdSharp;

namespace SelmeZa.Infrastructure.Services.Compression;

public sealed class ZstdRawFile : IFile
{
  /// <summary>
  /// This is the skippable-frame header: a four-byte magic followed by a four-byte length field.
  /// </summary>
  private const int SkippableFrameOverhead = sizeof(int) * 2;

  /// <summary>
  /// These are the first four bytes of the size trailer. TryReadSizeFromMeta compares them, and
  /// Dispose writes them.
  /// </summary>
  static ReadOnlySpan<byte> SkippableMagic =>
    new byte[] { (byte)'P', (byte)'*', (byte)'M', 0x18 };

  private readonly IFile __File;
  /// <summary>
  /// The write stream and its adapter exist only while the file is writable and open. Write throws
  /// when they are null.
  /// </summary>
  private CompressionStream __WriteStream;
  private DataSourceToStreamAdapter __WriteAdapter;
  private DecompressionStream __ReadStream;
  private DataSourceToStreamAdapter __ReadAdapter;
  /// <summary>
  /// This is the decompressed offset the read stream has reached. Read compares it to each request
  /// to decide whether to reopen, skip or continue.
  /// </summary>
  private long __ReadPosition;
  private readonly int __CompressionLevel;

  private ZstdRawFile(IFile file, int compressionLevel)
  {
    __File = file;
    NameId = file.NameId;
    __CompressionLevel = compressionLevel;
    Initialize();
  }

  public FileId NameId { get; }
  public bool IsReadOnly => __File.IsReadOnly;
  public bool IsCompressed => true;
  /// <summary>
  /// The inner file's size is clamped to zero if it reports a negative value.
  /// </summary>
  public long CompressedSize => Math.Max(0, __File.SizeInBytes);
  public long SizeInBytes { get; private set; }

  public static IFile Open(IFile file, int cl)
  {
    return new ZstdRawFile(file, cl);
  }

  /// <summary>
  /// The trailer is 8 bytes of header plus an 8-byte size, 16 bytes in total.
  /// </summary>
  const int MetaSize = SkippableFrameOverhead + sizeof(long);

  public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
  {
    // A negative or past-end offset, or an empty buffer, reads nothing instead of throwing.
    if (byteOffset < 0 || byteOffset >= SizeInBytes || dstBuffer.Length == 0)
      return 0;

    // Random access: a stream only reads forward, so backwards (or first) access reopens the
    // frame from decoder offset zero and skips forward. Sequential reads reuse the open stream.
    if (__ReadStream == null || byteOffset < __ReadPosition)
      ReopenReadStream();

    // Forward gaps are decoded and discarded; for example, with the stream at 100 and a request at
    // 4096, 3996 bytes are skipped.
    if (byteOffset > __ReadPosition)
    {
      Skip(__ReadStream, byteOffset - __ReadPosition);
      __ReadPosition = byteOffset;
    }

    // The read is clamped to the file end; for example, with SizeInBytes 1000, offset 900 and a
    // 4096-byte buffer, toRead is 100.
    int toRead = (int)Math.Min(dstBuffer.Length, SizeInBytes - byteOffset);
    int totalRead = 0;
    while (totalRead < toRead)
    {
      // One Read call may return fewer bytes than asked, so the loop repeats. A zero return means
      // the data ended early, and the partial count is returned.
      int chunk = __ReadStream.Read(dstBuffer.Slice(totalRead, toRead - totalRead));
      if (chunk == 0)
        break;
      totalRead += chunk;
    }
    __ReadPosition += totalRead;
    return totalRead;
  }

  public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
  {
    if (IsReadOnly)
      throw new IOException("File is read only.");

    if (__WriteStream == null)
      throw new IOException("File is opened read-only (existing file).");

    // Writes must land exactly at the current end; after 10 bytes, the next write must use offset
    // 10.
    if (byteOffset != SizeInBytes)
      throw new IOException("Append-only.");

    if (srcBuffer.Length == 0)
      return 0;

    __WriteStream.Write(srcBuffer);
    SizeInBytes += srcBuffer.Length;
    return srcBuffer.Length;
  }

  public void Dispose()
  {
    __ReadStream?.Dispose();
    __ReadStream = null;
    __ReadAdapter?.Dispose();
    __ReadAdapter = null;

    try
    {
      if (__WriteStream != null)
      {
        // The compressor is closed first so its final frame is flushed before the trailer is
        // placed after it.
        __WriteStream.Dispose();
        Span<byte> metaBuffer = stackalloc byte[MetaSize];
        SkippableMagic.CopyTo(metaBuffer);
        // The length field is 8, the size of the payload that follows.
        BinaryPrimitives.WriteInt32LittleEndian(metaBuffer[sizeof(int)..], sizeof(long));
        BinaryPrimitives.WriteInt64LittleEndian(metaBuffer[(2 * sizeof(int))..], SizeInBytes);
        try { __WriteAdapter.Write(metaBuffer); }
        finally
        {
          // The adapter is released and the fields cleared even if writing the trailer throws. The
          // outer finally then disposes the inner file regardless.
          __WriteAdapter.Dispose();
          __WriteStream = null;
          __WriteAdapter = null;
        }
      }
    }
    finally { __File.Dispose(); }
  }

  private void Initialize()
  {
    // An empty inner file starts a new archive with SizeInBytes still zero.
    if (__File.SizeInBytes == 0)
    {
      OpenWriteStream(0);
      return;
    }

    if (TryReadSizeFromMeta(out long metaSize))
    {
      SizeInBytes = metaSize;
      if (!IsReadOnly)
        OpenWriteStream(__File.SizeInBytes - MetaSize);
      else
      {
        // Validate the frame is actually readable, not just that the meta suffix exists.
        ValidateZstdStream(stream => stream.ReadByte());
      }
    }
    else
    {
      // Without a trailer, the size comes from a full decompression pass, and new frames are
      // appended after all the existing content.
      ValidateZstdStream(stream => SizeInBytes = ReadDecompressedSize(stream));
      if (!IsReadOnly)
        OpenWriteStream(__File.SizeInBytes);
    }
  }

  /// <summary>
  /// Runs the check on a fresh decoder and rebuilds the decoder afterwards, whether or not the
  /// check succeeded.
  /// </summary>
  private void ValidateZstdStream(Action<Stream> action)
  {
    ReopenReadStream();
    try
    {
      action(__ReadStream);
    }
    catch (ZstdException)
    {
      // A zstd decoding error becomes the domain's corruption exception with a localized message.
      throw new ZstdCorruptedException(Str.Get("ZstdFileCorruptedReadError"));
    }
    finally
    {
      // Leave the stream instance at a known decoder state (offset zero) for Read().
      ReopenReadStream();
    }
  }

  private bool TryReadSizeFromMeta(out long uncompressedSize)
  {
    uncompressedSize = 0;
    if (__File.SizeInBytes < MetaSize)
      return false;

    Span<byte> metaBuffer = stackalloc byte[MetaSize];
    __File.Read(metaBuffer, __File.SizeInBytes - MetaSize);

    // The trailer is accepted only if the magic matches, the length field is 8 and the size is
    // non-negative; otherwise the full scan is used.
    if (!metaBuffer[..sizeof(int)].SequenceEqual(SkippableMagic))
      return false;

    int storedSize = BinaryPrimitives.ReadInt32LittleEndian(metaBuffer.Slice(sizeof(int), sizeof(int)));
    if (storedSize != sizeof(long))
      return false;

    long value = BinaryPrimitives.ReadInt64LittleEndian(metaBuffer[(2 * sizeof(int))..]);
    if (value < 0)
      return false;

    uncompressedSize = value;
    return true;
  }

  private static long ReadDecompressedSize(Stream stream)
  {
    long total = 0;
    // The whole stream is decoded in 2 MB chunks and only the byte count is kept.
    Span<byte> discard = new byte[2 * 1024 * 1024]; // 2 MB discard buffer

    while (true)
    {
      int bytesRead = stream.Read(discard);
      if (bytesRead == 0)
        break;
      total += bytesRead;
    }

    return total;
  }

  private void OpenWriteStream(long seekPosition)
  {
    __WriteAdapter = new DataSourceToStreamAdapter(__File);
    // A reopened stream starts at offset zero, so an existing file's frames must be skipped over;
    // a fresh file has seekPosition zero and this is a no-op.
    __WriteAdapter.Seek(seekPosition, SeekOrigin.Begin);
    __WriteStream = new CompressionStream(__WriteAdapter, level: __CompressionLevel, leaveOpen: true);
    // This sets the zstd worker-thread count from the cached processor estimate.
    __WriteStream.SetParameter(
      ZstdSharp.Unsafe.ZSTD_cParameter.ZSTD_c_nbWorkers, EfficientProcessorCount);
  }

  // Both Read() (random access) and the constructor's one-pass validation use a DecompressionStream.
  private void ReopenReadStream()
  {
    __ReadStream?.Dispose();
    __ReadAdapter?.Dispose();
    __ReadAdapter = new DataSourceToStreamAdapter(__File);
    __ReadStream = new DecompressionStream(__ReadAdapter, leaveOpen: true);
    __ReadPosition = 0;
  }

  private static void Skip(Stream stream, long count)
  {
    // The buffer is sized to min(2 MB, count), so a skip of 3996 bytes allocates only 3996.
    Span<byte> discard = new byte[(int)Math.Min(2 * 1024 * 1024L, count)];
    while (count > 0)
    {
      int read = stream.Read(discard[..(int)Math.Min(discard.Length, count)]);
      if (read == 0)
        break;
      count -= read;
    }
  }

  static int __EfficientProcessorCount = 0;
  static int EfficientProcessorCount
  {
    get
    {
      if (__EfficientProcessorCount == 0)
      {
        int cpuCount = Environment.ProcessorCount;
        // With more than three processors, two are left free (8 gives 6); otherwise one worker is
        // used. The result is cached after the first call.
        __EfficientProcessorCount = cpuCount > 3 ? cpuCount - 2 : 1;
      }
      return __EfficientProcessorCount;
    }
  }
}
