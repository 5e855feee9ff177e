/*
 * Adapts an IFile into the offset-based read and write source that the native zip wrapper calls
 * back into, and classifies the file on construction. A file that is empty or starts with the zip
 * signature is used directly, with SplitSize 0. Otherwise a sibling .z01 file must exist, and its
 * size becomes SplitSize, marking a split archive. Anything else raises FileIsNotZipException.
 * Dispose disposes the wrapped file.
 */
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.ProjectConstants;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native;
using System.Buffers.Binary;
using System.IO;
namespace SelmeZa.Infrastructure.Services.Zip
{
    internal class DataSourceToZipSource
    {
        private readonly IFile __InternalDataSource;

        public DataSourceToZipSource(IFile file, IFilesService fileService)
        {
            FilesService = fileService;

            if (!CheckIsZip(file))
            {
                // Example: "data.zip" without the signature makes the code look for "data.z01"; if
                // that file is 65536 bytes long, SplitSize becomes 65536.
                SplitSize = CheckZipSplit(file);

                // A missing .z01 returns 0, and an empty .z01 also gives 0, so both reject the
                // file.
                if (SplitSize <= 0)
                    throw new FileIsNotZipException(Str.Get("FileIsNotZip"));
            }

            __InternalDataSource = file;
        }

        private IFilesService FilesService { get; }

        private long CheckZipSplit(IFile file)
        {
            // The .z01 name is derived from the file path alone, so the segment file must sit
            // beside it.
            FileId fileZ01NameId = new FileId(Path.ChangeExtension(file.NameId.Path, ".z01"));
            if (!FilesService.IsFileExist(fileZ01NameId, false))
                return 0;

            IFile z01File = FilesService.OpenFile(fileZ01NameId, OpenMode.ReadOnly);
            long segmentSize = z01File.SizeInBytes;
            z01File.Dispose();

            return segmentSize;
        }

        private bool CheckIsZip(IReadable file)
        {
            // An empty file passes the check, with SplitSize left at 0.
            if (file.SizeInBytes == 0)
                return true;
            if (file.SizeInBytes < 4)
                return false;

            Span<byte> signature = new byte[4];
            // Reads the first four bytes at offset 0 and compares them with
            // Constants.ZIP_SIGNATURE.
            file.Read(signature, 0);
            return signature.SequenceEqual(Common.Constants.ZIP_SIGNATURE);
        }

        public long SizeInBytes => __InternalDataSource.SizeInBytes;
        public long SplitSize { get; }

        public string FilePath => __InternalDataSource.NameId.Path;

        public int Read(IntPtr intPtr, long offset, int byteCount)
        {
            // The native offset is passed through unchanged, so it is an absolute position in the
            // wrapped file. The byte count the file returns goes back to the caller.
            return __InternalDataSource.Read(intPtr.AsSpan(byteCount), offset);
        }

        public int Write(IntPtr intPtr, long offset, int byteCount)
        {
            return __InternalDataSource.Write(intPtr.AsSpan(byteCount), offset);
        }

        public void Dispose()
        {
            __InternalDataSource.Dispose();
        }
    }
}
