/*
 * Base class for the entry that MinizipArchive hands out. It holds the archive's native zip handle
 * and the data source, and it uses the archive path as its identity. Subclasses set read-only
 * state and size and override Read or Write, since the base versions throw NotSupportedException.
 * Dispose calls the subclass Close at most once, under a lock.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
namespace SelmeZa.Infrastructure.Services.Zip.MiniZip
{
    internal abstract class MiniZipEntry : IFile
    {
        protected readonly IntPtr __ZipHandle;
        private bool __IsDisposed;
        private readonly DataSourceToZipSource __InternalDataSource;

        public abstract bool IsReadOnly { get; }

        protected abstract void Close();
        public bool IsCompressed => true;
        /// <summary>
        /// Reports the size of the whole archive file, not a per-entry compressed size.
        /// </summary>
        public long CompressedSize => __InternalDataSource.SizeInBytes;

        private readonly object __Sync = new object();
        public MiniZipEntry(IntPtr zipHandle, DataSourceToZipSource internalDataSource)
        {
            __ZipHandle = zipHandle;
            __InternalDataSource = internalDataSource;
            // FilePath reads __InternalDataSource, so that field must be assigned before this
            // line.
            NameId = new FileId(FilePath);
        }

        public string FilePath => __InternalDataSource.FilePath;

        public FileId NameId { get; }

        public long SizeInBytes { get; protected set; }

        public void Dispose()
        {
            lock (__Sync)
            {
                if (!__IsDisposed)
                {
                    Close();
                    __IsDisposed = true;
                }
            }
        }

        public virtual int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public virtual int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }
    }
}
