/*
 * Presents a file stored as numbered parts (.001, .002, … or .z01, .z02, … followed by the .zip
 * itself) as one continuous IFile. Open and OpenZipSplitFile probe the disk for consecutive parts
 * to learn the part count, keep the last part open and take a uniform segment size from the first
 * part. Read and Write trim the request, then ReadIOInternal and WriteIOInternal loop, asking
 * GetSegmentAndOffset, via GetSegmentForIO, for the part under the current position and how many
 * bytes fit in it. Besides the last part, at most one middle part is cached at a time, and in
 * ReadWrite mode writes past the end add new parts.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SelmeZa.Infrastructure.Services.Devices
{
    /// <summary>
    /// Файл, разбитый на последовательные сегменты (.001, .002, ... или .z01, .z02, ... для старых zip-архивов)
    /// </summary>
    public class SplitFile : IFile
    {
        /// <summary>
        /// Size of every part but the last; offsets map to parts by dividing by this value, so all
        /// earlier parts are treated as exactly this long.
        /// </summary>
        private readonly long __SegmentSize;
        private readonly OpenMode __OpenMode;
        private readonly IFileOperation __FileOperationService;
        private long __SegmentsCount;
        /// <summary>
        /// Index of the part held in __CurrentSegment, or -1 when no middle part is cached.
        /// </summary>
        private long __CurrentSegmentIndex = -1;
        private IFile? __CurrentSegment = null;
        /// <summary>
        /// Handle to the final part, held until Dispose and read by SizeInBytes; a ReadWrite write
        /// that adds a part replaces it.
        /// </summary>
        private IFile? __LastSegment;

        /// <summary>
        /// Example: segment size 100, three parts and a 40-byte last part give 2 * 100 + 40 = 240.
        /// </summary>
        public long SizeInBytes => (__SegmentsCount - 1) * __SegmentSize + __LastSegment.SizeInBytes;
        public FileId NameId { get; }
        private bool IsOldZip { get; set; }
        public bool IsReadOnly => __OpenMode == OpenMode.ReadOnly;

        /// <param name="fileOperation"></param>
        /// <param name="firstFileFileId"></param>
        /// <param name="segmentSize"></param>
        /// <param name="openMode"></param>
        /// <param name="segmentsCount"></param>
        /// <param name="lastSegment"></param>
        private SplitFile(
            IFileOperation fileOperation,
            FileId firstFileFileId,
            long segmentSize,
            OpenMode openMode,
            int segmentsCount,
            IFile lastSegment
            )
        {
            __SegmentSize = segmentSize;
            NameId = firstFileFileId;
            __FileOperationService = fileOperation;
            __OpenMode = openMode;
            __SegmentsCount = segmentsCount;
            __LastSegment = lastSegment;
        }

        /// <summary>
        /// OpenSplitFile
        /// Путь может являться многотомным, если файл заканчивается на .001 <br />
        /// Последующие сегменты ищутся по тому же пути с увеличивающимся номером.
        /// </summary>
        /// <param name="fileOperation"></param>
        /// <param name="firstFile"></param>
        /// <param name="mode"></param>
        /// <param name="forceSplitSize">Если указать конкретный размер разбиения, то он используется как размер сегмента, пока существует только первый файл</param>
        /// <returns></returns>
        public static SplitFile Open(IFileOperation fileOperation, IFile firstFile, OpenMode mode, long forceSplitSize = 0)
        {
            if (!firstFile.NameId.Path.EndsWith(".001"))
            {
                throw new FileNotFoundException();
            }
            // An empty first part is rejected in ReadOnly mode, and in any mode without
            // forceSplitSize, where it would give a segment size of zero.
            if (firstFile.SizeInBytes <= 0 && (mode == OpenMode.ReadOnly || forceSplitSize == 0))
            {
                throw new FileNotFoundException();
            }
            // Probing starts at index 1, which GetFilePathWithIndex turns into .002. With .002 and
            // .003 present the loop stops at index 3, the part count, once .004 is not found.
            int index = 0;
            while (true)
            {
                index++;
                var currentFilePath = SplitFile.GetFilePathWithIndex(firstFile.NameId.Path, index, false);
                if (!fileOperation.IsFileExists(currentFilePath.Path))
                {
                    break;
                }
            }
            var finalIndex = index - 1;
            // With only .001 present, the given file is itself the last part; otherwise the last
            // existing part is opened in the requested mode.
            var lastSegment = finalIndex == 0 ? firstFile : fileOperation.OpenRawFile(SplitFile.GetFilePathWithIndex(firstFile.NameId.Path, finalIndex, false).Path, mode);
            // forceSplitSize applies only while .001 is the sole part; once more parts exist, the
            // first part's real size is the segment size.
            long firstChunkSize = forceSplitSize == 0 || finalIndex > 0 ? firstFile.SizeInBytes : forceSplitSize;
            var splitFile = new SplitFile(
                fileOperation,
                firstFile.NameId,
                firstChunkSize,
                mode,
                index,
                lastSegment
            );

            // When another file is the last part, the first handle is not kept; GetSegmentForIO
            // reopens part 0 on demand. Otherwise it stays owned as the last segment.
            if (finalIndex > 0)
            {
                firstFile.Dispose();
            }

            return splitFile;
        }
        public static SplitFile OpenZipSplitFile(IFileOperation fileOperation, IFile zipFile)
        {
            var fileIdName = zipFile.NameId.Path.Substring(0, zipFile.NameId.Path.LastIndexOf('.'));
            // Counts .z01, .z02, … from index 0 until one is missing; the .zip itself is the final
            // part, hence index + 1 parts below.
            int index = 0;
            while (true)
            {
                var currentFilePath = SplitFile.GetFilePathWithIndex(zipFile.NameId.Path, index, true);
                if (!fileOperation.IsFileExists(currentFilePath.Path))
                {
                    break;
                }
                index++;
            }

            var firstChunkSize = zipFile.SizeInBytes;
            // With at least one .zNN part the segment size comes from .z01. With none, the
            // .zip's own size is used.
            if (index > 0)
            {
                var firstZipFilePath = SplitFile.GetFilePathWithIndex(zipFile.NameId.Path, 0, true);
                using var firstZipFile = fileOperation.OpenRawFile(firstZipFilePath.Path, OpenMode.ReadOnly);
                firstChunkSize = firstZipFile.SizeInBytes;
            }

            // Old zip sets are opened ReadOnly with the .zip as last segment; IsOldZip makes
            // GetSegmentForIO look up middle parts by .zNN names.
            var splitFile = new SplitFile(
                fileOperation,
                zipFile.NameId,
                firstChunkSize,
                OpenMode.ReadOnly,
                index + 1,
                zipFile
            )
            {
                IsOldZip = true
            };
            return splitFile;
        }
        private static FileId GetFilePathWithIndex(string firstFileFilePath, int index, bool isOldZip)
        {
            // The prefix keeps everything up to and including the last dot, so the extension is
            // replaced by the part number.
            string prefix = firstFileFilePath.Substring(0, firstFileFilePath.LastIndexOf('.') + 1);

            // Part numbers are one-based: index 0 gives 001 (or z01) and index 11 gives 012 (or
            // z12); longer numbers are not truncated.
            string index_string = (index + 1).ToString();
            if (!isOldZip)
            {
                while (index_string.Length < 3)
                {
                    index_string = "0" + index_string;
                }
                return new FileId(prefix + index_string);
            }
            else
            {
                if (index_string.Length == 1)
                {
                    index_string = "0" + index_string;
                }
                return new FileId(prefix + "z" + index_string);
            }
        }
        public void Dispose()
        {
            __CurrentSegment?.Dispose();
            __LastSegment?.Dispose();
        }
        public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            int bufferLength = dstBuffer.Length;
            (byteOffset, bufferLength) = this.CalculateIoBoundParameters(byteOffset, bufferLength, useSize: true);
            // The span is cut to the length returned by CalculateIoBoundParameters, so the read
            // loop never asks for more than that.
            dstBuffer = dstBuffer[..bufferLength];
            return ReadIOInternal(dstBuffer, byteOffset);
        }
        public int Write(ReadOnlySpan<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            int bufferLength = dstBuffer.Length;
            (byteOffset, bufferLength) = this.CalculateIoBoundParameters(byteOffset, bufferLength, useSize: false);
            dstBuffer = dstBuffer[..bufferLength];
            return WriteIOInternal(dstBuffer, byteOffset);
        }
        private (IFile? segment, long startOffset, long segmentLimit) GetSegmentForIO(long byteOffset)
        {
            // Example: segment size 100 and offset 250 give part index 2 with a local offset of
            // 50.
            int segmentIndex = (int)(byteOffset / __SegmentSize);
            IFile? segment = null;
            // The last part comes from __LastSegment without touching the cache, so a cached
            // middle part survives alternating access with the file's end.
            if (segmentIndex == __SegmentsCount - 1)
            {
                segment = __LastSegment;
            }
            else if (__CurrentSegmentIndex != segmentIndex)
            {
                // The cache is cleared before opening the next part, so a failed open leaves no
                // index pointing at a disposed handle.
                __CurrentSegment?.Dispose();
                __CurrentSegmentIndex = -1;
                __CurrentSegment = null;
                // Reaching past the end only extends the file in ReadWrite mode. The new part becomes
                // the last segment, so its index must be exactly the next one, or the part count
                // and offsets diverge. In other modes, a null segment ends the I/O loop.
                if (__SegmentsCount <= segmentIndex)
                {
                    if (__OpenMode == OpenMode.ReadWrite)
                    {
                        __LastSegment?.Dispose();
                        __LastSegment = __FileOperationService.OpenRawFile(GetFilePathWithIndex(this.NameId.Path, segmentIndex, false).Path, __OpenMode);
                        segment = __LastSegment;
                        __SegmentsCount++;
                    }
                    else
                    {
                        return new(null, __SegmentSize * segmentIndex, 0);
                    }
                }
                else
                {
                    __CurrentSegment = __FileOperationService.OpenRawFile(GetFilePathWithIndex(this.NameId.Path, segmentIndex, IsOldZip).Path, __OpenMode);
                    __CurrentSegmentIndex = segmentIndex;
                    segment = __CurrentSegment;
                }
            }
            else
            {
                segment = __CurrentSegment;
            }

            // Calculate segment-relative offset and remaining space in segment            
            long localOffset = byteOffset % __SegmentSize;
            // ReadOnly limits I/O to the part's real size, stopping reads at the end of a short
            // last part; writable modes allow a part to grow to the full segment size. Example: a
            // 70-byte last part at local offset 50 gives 20.
            long segmentLimit = (__OpenMode == OpenMode.ReadOnly ? segment.SizeInBytes : __SegmentSize) - localOffset;

            return new(segment, this.__SegmentSize * segmentIndex, segmentLimit);
        }
        private (IFile? segment, long offset, int length) GetSegmentAndOffset(long byteOffset, int byteCount, int currentOffset)
        {
            // Get current segment and available space
            var (segment, startOffset, segmentLimit) = GetSegmentForIO(byteOffset + currentOffset);
            if (segment == null)
            {
                return new(null, 0, 0);
            }

            // Calculate how much to process in this segment
            int segmentLength = (int)Math.Min(byteCount - currentOffset, segmentLimit);

            // Calculate segment-specific offset
            long segmentOffset = byteOffset + currentOffset - startOffset;
            // Example: byteOffset 250, byteCount 80, writable, segment size 100: the first call
            // gives offset 50, length 50; with currentOffset 50 the next lands on part 3 at offset
            // 0, length 30.
            return new(segment, segmentOffset, segmentLength);
        }
        public int ReadIOInternal(Span<byte> buffer, long byteOffset)
        {
            int offset = 0;
            int length = buffer.Length;
            // Each pass covers at most one part; a short read just advances offset, and the next
            // pass recomputes the part from the new position.
            while (offset < length)
            {
                // Определяем сегмент и размер для обработки
                var (segment, segmentOffset, currentLength) = GetSegmentAndOffset(byteOffset, length, offset);
                if (segment is null)
                {
                    break;
                }

                // Выполняем чтение
                int readCount = segment.Read(buffer.Slice(offset, currentLength), segmentOffset);
                // A null part or a zero-byte read ends the loop, so the returned count can be less
                // than the buffer length.
                if (readCount == 0)
                {
                    break;
                }
                offset += readCount;
            }
            return offset;
        }
        public int WriteIOInternal(ReadOnlySpan<byte> buffer, long byteOffset)
        {
            int offset = 0;
            int length = buffer.Length;
            // Writes use the same per-part loop; in ReadWrite mode, moving past the last part
            // makes GetSegmentForIO create the next one.
            while (offset < length)
            {
                // Получаем текущий сегмент и размер для обработки
                var (segment, segmentOffset, currentLength) = GetSegmentAndOffset(byteOffset, length, offset);
                if (segment is null)
                {
                    break;
                }

                // Выполняем запись
                int writeCount = segment.Write(buffer.Slice(offset, currentLength), segmentOffset);
                if (writeCount == 0)
                {
                    break;
                }
                offset += writeCount;
            }
            return offset;
        }
    }

}
