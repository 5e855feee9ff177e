using System.IO;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.Infrastructure.Services.Compression;

/// <summary>
/// A seekable Stream over an IFile for the zstd streams. Disposing the adapter leaves the file
/// open: its owner disposes it.
/// </summary>
public sealed class DataSourceToStreamAdapter : Stream
{
  private readonly IFile __File;
  private long __Position;

  public DataSourceToStreamAdapter(IFile file)
  {
    __File = file;
  }

  public override bool CanRead => true;
  public override bool CanSeek => true;
  /// <summary>
  /// This follows the file's read-only flag. Write does not check it, so a write to a read-only
  /// file fails in the file itself.
  /// </summary>
  public override bool CanWrite => !__File.IsReadOnly;
  public override long Length => __File.SizeInBytes;

  public override long Position
  {
    get => __Position;
    set => Seek(value, SeekOrigin.Begin);
  }

  public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

  public override int Read(Span<byte> buffer)
  {
    // At or past the end, this returns 0 without touching the file, which stream readers take as
    // end of stream.
    if (buffer.Length == 0 || __Position >= __File.SizeInBytes)
      return 0;

    int read = __File.Read(buffer, __Position);
    __Position += read;
    return read;
  }

  public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

  public override void Write(ReadOnlySpan<byte> buffer)
  {
    // This loops until every byte is written. A write of zero bytes throws instead of looping
    // forever.
    while (buffer.Length > 0)
    {
      int written = __File.Write(buffer, __Position);
      if (written <= 0)
        throw new IOException("Failed to write to the file.");
      __Position += written;
      buffer = buffer[written..];
    }
  }

  public override long Seek(long offset, SeekOrigin origin)
  {
    long position = origin switch
    {
      SeekOrigin.Begin => offset,
      SeekOrigin.Current => __Position + offset,
      SeekOrigin.End => __File.SizeInBytes + offset,
      _ => throw new ArgumentOutOfRangeException(nameof(origin))
    };
    // Only negative positions are rejected. Seeking past the end is allowed, and reads from there
    // return 0.
    if (position < 0)
      throw new IOException("Seek before the start of the file.");
    __Position = position;
    return __Position;
  }

  /// <summary>
  /// This does nothing, because every Write goes straight to the file.
  /// </summary>
  public override void Flush()
  {
  }

  public override void SetLength(long value) => throw new NotSupportedException();
}
