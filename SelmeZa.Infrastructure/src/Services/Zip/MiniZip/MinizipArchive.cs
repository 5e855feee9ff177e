/*
 * Opens a zip archive through the native MinizipWrapper library, which gets file data through
 * managed read and write callbacks that forward to DataSourceToZipSource. The constructor
 * classifies the file and pins the two callback delegates with GCHandles. Each open method creates
 * a native handle, records whether it was opened for writing, and stores the current entry
 * returned to callers. Reading picks the largest entry and uses the segment-size variant for split
 * archives. Callback exceptions are stored and reported to native code as -1. Dispose closes the
 * entry, then the native handle with the matching close call, then the data source, and finally
 * frees the delegate handles.
 */
using SelmeZa.Common;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure.Native;
using System.Runtime.InteropServices;
namespace SelmeZa.Infrastructure.Services.Zip.MiniZip
{
    /// <summary>
    /// Managed view of the native entry record read with Marshal.PtrToStructure; its field order
    /// and types define the layout and must match the native side.
    /// </summary>
    internal struct MinizipEntryShortInfo
    {
        public int FileNameSize;
        public IntPtr Filename;
        public long Size;

        /// <summary>
        /// Decodes exactly FileNameSize bytes of UTF-8 starting at Filename, so the name need not
        /// be null-terminated.
        /// </summary>
        public string FileNameString => Marshal.PtrToStringUTF8(Filename, FileNameSize)!;      
    }
    public class MinizipArchive : IZipArchive, IDisposable
    {
        private readonly DataSourceToZipSource __InternalDataSource;
        private readonly object __Sync = new object();
        /// <summary>
        /// These handles keep the callback delegates reachable for the archive's lifetime, so
        /// native code can keep calling the function pointers it was given.
        /// </summary>
        private GCHandle __ReadDelegateHandle;
        private GCHandle __WriteDelegateHandle;
        /// <summary>
        /// Item1 is the native handle. Item2 is true when the handle came from OpenW, and it
        /// decides between CloseW and CloseR in Dispose.
        /// </summary>
        private (IntPtr Item1, bool Item2) __MinizipArchiveHandle = (IntPtr.Zero, false);
        /// <summary>
        /// Set by either callback when the data source throws. In this class only
        /// CreateEntryForWrite rethrows it.
        /// </summary>
        private Exception? __LastExeption;
        /// <summary>
        /// The entry handed to callers. OpenEntryForRead returns it again on repeat calls, and
        /// Dispose disposes it.
        /// </summary>
        private MiniZipEntry? __CurrentEntry;
        private bool __IsDisposed;

        public MinizipArchive(IFile file, IFilesService filesService)
        {
            __InternalDataSource = new DataSourceToZipSource(file, filesService);
            // The delegates are kept in GCHandles and read back through Target, so every native
            // call receives these same instances.
            ReadFunctionDelegate read = ReadFunction;
            WriteFunctionDelegate write = WriteFunction;
            __ReadDelegateHandle = GCHandle.Alloc(read);
            __WriteDelegateHandle = GCHandle.Alloc(write);
        }

        public IFile CreateEntryForWrite(CompressionMethod compression)
        {
            lock (__Sync)
            {
                EnsureNotDisposed();
                var read = GetReadFunction();
                var write = GetWriteFunction();

                // The write handle gets both callbacks and the current file size; a zero handle
                // means the native open failed.
                IntPtr nativeHandle = OpenW(read, write, __InternalDataSource.SizeInBytes);
                if (nativeHandle == IntPtr.Zero)
                {
                    throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 7));
                }

                __MinizipArchiveHandle = (nativeHandle, isWrite: true);
                __CurrentEntry = new MinizipWritableEntry(__MinizipArchiveHandle.Item1, compression, __InternalDataSource);
                // A callback failure during the open or the entry creation surfaces here as the
                // original exception.
                if (__LastExeption != null) throw __LastExeption;
                return __CurrentEntry;
            }
        }

        public IFile OpenEntryForRead()
        {
            lock (__Sync)
            {
                EnsureNotDisposed();

                // Repeat calls return the existing entry, whether it was opened for reading or for
                // writing, without opening a new handle.
                if (__CurrentEntry != null)
                    return __CurrentEntry;

                var read = GetReadFunction();
                IntPtr nativeHandle;
                // SplitSize 0 means a single-file archive; otherwise the native reader is given
                // the .z01 segment size.
                if (__InternalDataSource.SplitSize == 0)
                    nativeHandle = OpenR(read, __InternalDataSource.SizeInBytes);
                else
                    nativeHandle = OpenSplitR(read, __InternalDataSource.SizeInBytes, __InternalDataSource.SplitSize);

                if (nativeHandle == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Failed to open archive for reading.");
                }

                __MinizipArchiveHandle = (nativeHandle, isWrite: false);
                // Either sets __CurrentEntry or throws, so __CurrentEntry is not null when this
                // returns.
                GetEntryWithMaxSize();
                return __CurrentEntry!;
            }
        }

        public IFile OpenEntryForWrite()
        {
            lock (__Sync)
            {
                EnsureNotDisposed();
                var read = GetReadFunction();
                var write = GetWriteFunction();

                IntPtr nativeHandle = OpenW(read, write, __InternalDataSource.SizeInBytes);
                if (nativeHandle == IntPtr.Zero)
                {
                    throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 0));
                }

                __MinizipArchiveHandle = (nativeHandle, isWrite: true);

                // The returned pointer is where EnumeratorGetCurrentEntry writes the entry record,
                // and it is closed in the finally block below.
                IntPtr entryHandle = StartEntryEnumerator(__MinizipArchiveHandle.Item1);
                if (entryHandle == IntPtr.Zero)
                {
                    // Closes and clears the handle before throwing, so Dispose does not close it a
                    // second time.
                    CloseW(__MinizipArchiveHandle.Item1);
                    __MinizipArchiveHandle = (IntPtr.Zero, default);
                    throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 1));
                }

                try
                {
                    EnumeratorGetCurrentEntry(__MinizipArchiveHandle.Item1, entryHandle);
                    var info = Marshal.PtrToStructure<MinizipEntryShortInfo>(entryHandle);
                    // A record that is all zero is treated as a corrupted archive; the finally
                    // block still closes the enumerator.
                    if (info.Size == 0 && info.FileNameSize == 0 && info.Filename == IntPtr.Zero)
                    {
                        throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 2));
                    }

                    long size = info.Size;
                    // The size of the first enumerated entry seeds the writable entry.
                    __CurrentEntry = new MinizipWritableEntry(__MinizipArchiveHandle.Item1, __InternalDataSource, size);
                    return __CurrentEntry;
                }
                finally
                {
                    EnumeratorClose(entryHandle);
                }
            }
        }

        public void Dispose()
        {
            lock (__Sync)
            {
                // Returns immediately on a second call, so Dispose can be called more than once.
                if (__IsDisposed)
                {
                    return;
                }

                try
                {
                    __CurrentEntry?.Dispose();
                    __CurrentEntry = null;
                    if (__MinizipArchiveHandle.Item1 != IntPtr.Zero)
                    {
                        if (__MinizipArchiveHandle.Item2)
                        {
                            // Write mode
                            CloseW(__MinizipArchiveHandle.Item1);
                        }
                        else
                        {
                            // Read mode
                            CloseR(__MinizipArchiveHandle.Item1);
                        }

                        __MinizipArchiveHandle = (IntPtr.Zero, false);
                    }
                }
                finally
                {
                    // Runs even when closing the entry or the handle throws, so the wrapped file
                    // is still disposed.
                    __InternalDataSource.Dispose();
                }

                // The delegate handles are freed only after the native handle is closed, so the
                // callbacks stay valid for any call native code makes while closing.
                if (__ReadDelegateHandle.IsAllocated)
                {
                    __ReadDelegateHandle.Free();
                }

                if (__WriteDelegateHandle.IsAllocated)
                {
                    __WriteDelegateHandle.Free();
                }

                __IsDisposed = true;
            }
        }

        #region Native API

        /// <summary>
        /// Cdecl must match the convention native code uses for the callbacks. ReadFunction and
        /// WriteFunction return the byte count from the data source, or -1 on an exception.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int ReadFunctionDelegate(IntPtr dstBuffer, long offset, int length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WriteFunctionDelegate(IntPtr srcBuffer, long offset, int length);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr OpenR(ReadFunctionDelegate read, long size);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr OpenSplitR(ReadFunctionDelegate read, long size, long segmentSize);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr OpenW(ReadFunctionDelegate read, WriteFunctionDelegate write, long size);


        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseR(IntPtr handle);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseW(IntPtr handle);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StartEntryEnumerator(IntPtr handle);

        /// <summary>
        /// The enumeration loops below keep advancing while this returns 0.
        /// </summary>
        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EnumeratorNextEntry(IntPtr handle);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EnumeratorGetCurrentEntry(IntPtr handle, IntPtr shortInfo);

        [DllImport("MinizipWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EnumeratorClose(IntPtr shortInfo);

        private WriteFunctionDelegate GetWriteFunction()
        {
            // The type test rejects a handle that no longer holds a write delegate.
            if (__WriteDelegateHandle.Target is not WriteFunctionDelegate write)
            {
                throw new InvalidOperationException("Delegate write targets are invalid.");
            }
            return write;
        }

        private ReadFunctionDelegate GetReadFunction()
        {
            if (__ReadDelegateHandle.Target is not ReadFunctionDelegate read)
            {
                throw new InvalidOperationException("Delegate read targets are invalid.");
            }
            return read;
        }

        #endregion Native API

        private void EnsureNotDisposed()
        {
            if (__IsDisposed)
            {
                throw new ObjectDisposedException(nameof(MinizipArchive));
            }
        }

        /// <summary>
        /// Called from native code. Exceptions are kept from crossing the native boundary by
        /// storing them and returning -1.
        /// </summary>
        private int ReadFunction(IntPtr dstBuffer, long offset, int length)
        {
            try
            {
                return __InternalDataSource.Read(dstBuffer, offset, length);
            }
            catch (Exception ex)
            {
                __LastExeption = ex;
                return -1;
            }
        }

        private int WriteFunction(IntPtr srcBuffer, long offset, int length)
        {
            try
            {
                return __InternalDataSource.Write(srcBuffer, offset, length);
            }
            catch (Exception ex)
            {
                __LastExeption = ex;
                return -1;
            }
        }

        /// <summary>
        /// Works in two passes. The first pass finds the largest Size; the second reopens the
        /// enumerator and takes the first entry with exactly that size. Example: sizes 10, 30, 30
        /// give maxSize 30, and the second entry is chosen.
        /// </summary>
        private void GetEntryWithMaxSize()
        {
            long maxSize = 0;
            MinizipEntryShortInfo? maxSizeInfo = null;

            IntPtr nativeEntryHandle = StartEntryEnumerator(__MinizipArchiveHandle.Item1);
            if (nativeEntryHandle == IntPtr.Zero)
            {
                throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 3));
            }
            try
            {
                int status;
                do
                {
                    EnumeratorGetCurrentEntry(__MinizipArchiveHandle.Item1, nativeEntryHandle);
                    var info = Marshal.PtrToStructure<MinizipEntryShortInfo>(nativeEntryHandle);
                    // The comparison is strictly greater and starts from 0, so zero-sized entries
                    // never qualify. An archive whose entries are all size 0 throws below.
                    if (info.Size > maxSize)
                    {
                        maxSize = info.Size;
                        maxSizeInfo = info;
                    }

                    status = EnumeratorNextEntry(__MinizipArchiveHandle.Item1);
                } while (status == 0);
            }
            finally
            {
                EnumeratorClose(nativeEntryHandle);
            }
            if (maxSizeInfo == null)
            {
                throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 4));
            }

            nativeEntryHandle = StartEntryEnumerator(__MinizipArchiveHandle.Item1);
            if (nativeEntryHandle == IntPtr.Zero)
            {
                throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 5));
            }
            try
            {
                int status;
                do
                {
                    EnumeratorGetCurrentEntry(__MinizipArchiveHandle.Item1, nativeEntryHandle);
                    var info = Marshal.PtrToStructure<MinizipEntryShortInfo>(nativeEntryHandle);
                    // When several entries share the maximum size, the first one found wins.
                    if (info.Size == maxSize)
                    {
                        __CurrentEntry = new MinizipReadableEntry(__MinizipArchiveHandle.Item1, info, __InternalDataSource);
                        return;
                    }

                    status = EnumeratorNextEntry(__MinizipArchiveHandle.Item1);
                } while (status == 0);

                // Reached only when the second pass finds no entry of size maxSize.
                throw new ZipCorruptedException(Str.Get("ZipFileCorruptedReadErrorParam", 6));
            }
            finally
            {
                EnumeratorClose(nativeEntryHandle);
            }
        }
    }
}
