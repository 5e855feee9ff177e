/*
 * Wraps a raw block device, opened through IDeviceOperation, as a data source that reads and
 * writes through unstable media. Reads and writes first move the whole buffer in one
 * seek-and-transfer, then fall back to 256 KiB chunks. Each chunk is retried with backoff delays
 * and a connection refresh. Lost read chunks can be zero-filled and unwritable chunks skipped,
 * with each loss recorded on the shared error-recovery service. Failure counters and a
 * failure-start timestamp, shared by the read and write paths, decide when to switch to the
 * chunked path for good and when to abort. Writes take the device lock and unmount on demand, and
 * __IOLock serializes stream access with reconnects, mount changes and disposal.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Models.BadBlock;
using SelmeZa.Domain.Enums;
using SelmeZa.Domain.Entities;
using System.Diagnostics;
using SelmeZa.Infrastructure.Services.Wrappers;
using System.Collections.Generic;
using ILoggerExtension = Microsoft.Extensions.Logging.LoggerExtensions;

namespace SelmeZa.Infrastructure.Services.Devices
{
    public class Disk : Common.Interfaces.DataSource.IDevice,
        Common.Interfaces.DataSource.IDataSource<DeviceId>,
        Common.Interfaces.DataSource.IReadable,
        Common.Interfaces.DataSource.IWithSize,
        IDisposable,
        Common.Interfaces.DataSource.IWritable,
        Common.Interfaces.DataSource.IWithSectorSize,
        IMountable,
        Common.Interfaces.DataSource.IStrictReadable,
        Common.Interfaces.DataSource.ISingleAttemptAccessible
    {
        /// <summary>
        /// Reconnection/retry/continue-on-error timings and thresholds. Resolved once per device.
        /// </summary>
        private readonly DiskIoTuning __Tuning;
        /// <summary>
        /// Number of extra whole-block write attempts in Write; the loop runs this count plus one
        /// times before falling back to chunks.
        /// </summary>
        private readonly int __MaxRetries;
        private readonly int __DefaultRetryDelayMs;
        /// <summary>
        /// Backoff per attempt index, looked up by Delay. Its Count also sets how many retries each
        /// 256 KiB chunk gets in the chunked read and write paths, so an empty table means one
        /// attempt per chunk and no retry.
        /// </summary>
        private readonly IReadOnlyDictionary<int, int> __RetryDelaysInSeconds;
        private readonly IDeviceOperation __DeviceOperationService;
        private readonly IDeviceMountService __DeviceMountService;
        private readonly IUnreadableDrives __UnreadableDrives;
        private readonly string __FilePath;
        private readonly OpenMode __Mode;
        private readonly ILogger<Disk> __Logger;
        private readonly DeviceLock __DeviceLock;
        /// <summary>
        /// Set to null by Dispose and at the start of every refresh, and left null if reopening
        /// fails; ReadOnce, WriteOnce and IsDeviceAttached test for that.
        /// </summary>
        private Common.Interfaces.Devices.DeviceStream? __Stream;
        /// <summary>
        /// Native handle of the current stream, passed to the mount and unmount calls; only Dispose
        /// resets it to zero.
        /// </summary>
        private nint __Handle;
        /// <summary>
        /// Once set, nothing in this class clears it, so every later Read goes straight to the
        /// chunked path.
        /// </summary>
        private bool __UseReadSmallBuffer;
        /// <summary>
        /// Same one-way switch for Write, turned on by RegisterWholeBlockWriteFailure.
        /// </summary>
        private bool __UseWriteSmallBuffer;
        /// <summary>
        /// Whole-block write failures in a row; reset only when a whole-block write succeeds.
        /// </summary>
        private int __ConsecutiveWriteBlockFailures;
        /// <summary>
        /// Chunks skipped in a row by the continue-on-error write path; reset by any successful
        /// whole-block or chunk write.
        /// </summary>
        private int __ConsecutiveSkippedWriteChunks;
        /// <summary>
        /// Lost read chunks in a row; reset by RegisterSuccessfulOperation, so a successful write
        /// also clears it.
        /// </summary>
        private int __ConsecutiveFailedReadChunks;
        /// <summary>
        /// Stopwatch timestamp of the first failure since the last success;
        /// GuardAgainstStalledDevice measures the stall from it.
        /// </summary>
        private long? __FailingSince;
        private IDeviceObservationPauser __ObservationPauser = null!;
        private IDeviceErrorRecoveryService __DeviceErrorRecoveryService;

        private string DriveNotFoundMessage(string drive) => Str.Get("Drive_Not_Found", drive);

        /// <summary>
        /// Resolved from the service locator on first use and cached in the field.
        /// </summary>
        private IDeviceObservationPauser ObservationPauser =>
            __ObservationPauser ?? (__ObservationPauser = ApplicationServiceLocator.GetService<IDeviceObservationPauser>());
        /// <summary>
        /// Resolved lazily the same way; the constructor never assigns the backing field.
        /// </summary>
        private IDeviceErrorRecoveryService DeviceErrorRecoveryService =>
            __DeviceErrorRecoveryService ?? (__DeviceErrorRecoveryService = ApplicationServiceLocator.GetService<IDeviceErrorRecoveryService>());

        public int SectorSize { get; set; }
        public long SizeInBytes { get; set; }
        public string Model { get; }
        public string Serial { get; }
        public bool IsMount { get; private set; }
        public DeviceId NameId { get; }
        /// <summary>
        /// Follows the open stream's CanWrite, so it can change after a refresh reopens the device.
        /// </summary>
        public bool IsReadOnly => !__Stream!.CanWrite;
        public string FilePath => __FilePath;

        /// <summary>
        /// Guards stream I/O, reconnects, mount changes and disposal. Being a C# lock it is
        /// reentrant, which lets Dispose call Unlock and Write call RefreshDeviceConnection while
        /// already holding it.
        /// </summary>
        private readonly object __IOLock = new();

        public Disk(
            IDeviceOperation deviceOperationService,
            IDeviceLockService deviceLockService,
            IDeviceMountService deviceMountService,
            IUnreadableDrives unreadableDrives,
            ILogger<Disk> logger,
            string filePath,
            OpenMode mode,
            string model,
            string serial,
            DiskIoTuning? tuning = null,
            long knownSizeInBytes = 0)
        {
            __Logger = logger;
            // Falls back to DiskIoTuning.Default when no tuning is given; the retry fields below
            // are taken from it once.
            __Tuning = tuning ?? DiskIoTuning.Default;
            __MaxRetries = __Tuning.MaxWholeBlockRetries;
            __DefaultRetryDelayMs = __Tuning.DefaultRetryDelayMs;
            __RetryDelaysInSeconds = __Tuning.RetryDelaysMs;
            __DeviceOperationService = deviceOperationService;
            __UnreadableDrives = unreadableDrives;
            __FilePath = filePath;
            __Mode = mode;
            Model = model;

            // Initialize device properties
            InitializeDevice(model);
            // If the stream reports a zero length, the caller-supplied size is used. If both are
            // zero, SizeInBytes stays 0, which caps every Read to zero bytes.
            if (SizeInBytes == 0)
                SizeInBytes = knownSizeInBytes;

            Serial = serial;
            // NameId is derived from this instance only after Serial is set, and the device lock
            // is keyed by that id.
            NameId = DeviceId.FromIDevice(this);
            __DeviceLock = new DeviceLock(deviceLockService, NameId);
            __DeviceMountService = deviceMountService;
        }

        #region Public Methods

        /// <summary>
        /// Lenient read: chunks that stay unreadable come back as zeros and are recorded as lost
        /// blocks instead of failing the call.
        /// </summary>
        public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
            => Read(dstBuffer, byteOffset, zeroFillLostChunks: true, token);

        /// <summary>
        /// Strict read: the first chunk that stays unreadable in the chunked path is thrown as its
        /// IOErrorException. Partial chunk reads are still zero-padded.
        /// </summary>
        public int ReadStrict(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
            => Read(dstBuffer, byteOffset, zeroFillLostChunks: false, token);

        private int Read(Span<byte> dstBuffer, long byteOffset, bool zeroFillLostChunks, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // cap the read cannot go beyond the device end
            int byteCountToRead = dstBuffer.Length + byteOffset > SizeInBytes ? (int)Math.Max(0, SizeInBytes - byteOffset) : dstBuffer.Length;
            dstBuffer = dstBuffer.Slice(0, byteCountToRead);
            // Reconnects if the stream is null. A failed reconnect leaves it null, and the Seek
            // below then throws into the fallback handler.
            CheckDeviceStreamOpen();
            // The threshold argument 2 goes to the recovery service; once it answers true, the
            // switch is permanent for this Disk.
            if (!__UseReadSmallBuffer && DeviceErrorRecoveryService.ShouldUseSmallBuffer(NameId, 2))
            {
                // "ShouldUseSmallBuffer" decides when source-device instability should switch
                // this disk reader from large reads to bounded small chunks, so the copy loop
                // can retry only the unreadable area instead of repeatedly re-reading a large block.
                ILoggerExtension.LogInformation(__Logger, $"Switching to small buffer mode for device {Model} due to consecutive block errors");
                __UseReadSmallBuffer = true;
            }

            if (__UseReadSmallBuffer)
                return ReadWithSmallerBuffer(dstBuffer, byteOffset, byteCountToRead, zeroFillLostChunks, token);

            try
            {
                __Stream!.Seek(byteOffset, SeekOrigin.Begin);
                int bytesRead = __Stream.Read(dstBuffer);
                // A zero-byte read is not treated as an error here, but it still drops through to
                // the chunked path, which retries per chunk.
                if (bytesRead > 0)
                {
                    RegisterSuccessfulOperation();
                    return bytesRead;
                }
            }
            catch (Exception ex)
            {
                // Starts the stall clock without recording a lost block; the chunked retry below
                // decides whether data is actually lost.
                RegisterFailedAttempt();
                ILoggerExtension.LogWarning(__Logger, ex, $"Failed to read from device {Model} at offset {byteOffset} using standard buffer. Retrying with smaller buffer.");
            }

            // Reached after an exception or an empty read; the chunked path re-reads the whole
            // capped range, not only the part after the failure.
            return ReadWithSmallerBuffer(dstBuffer, byteOffset, byteCountToRead, zeroFillLostChunks, token);
        }

        /// <summary>
        /// Single attempt with no retry, chunking, end-of-device capping or zero fill; callers get
        /// an IOErrorException directly. The success bookkeeping runs even when zero bytes come
        /// back, and failures do not start the stall clock.
        /// </summary>
        public int ReadOnce(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            CheckDeviceStreamOpen();

            // CheckDeviceStreamOpen swallows refresh failures, so the stream can still be null
            // here.
            if (__Stream == null)
                throw IOErrorException.CreateDeviceNotFound(Model, "read", byteOffset, dstBuffer.Length);

            try
            {
                __Stream.Seek(byteOffset, SeekOrigin.Begin);
                int bytesRead = __Stream.Read(dstBuffer);
                RegisterSuccessfulOperation();
                return bytesRead;
            }
            catch (ObjectDisposedException)
            {
                throw IOErrorException.CreateDeviceNotFound(Model, "read", byteOffset, dstBuffer.Length);
            }
            catch (Exception ex) when (ex is not IOErrorException)
            {
                ILoggerExtension.LogWarning(__Logger, ex, $"Failed to read from device {Model} at offset {byteOffset}");
                throw IOErrorException.CreateWithWin32ErrorData(Model, "read", byteOffset, dstBuffer.Length, ex);
            }
        }

        private int ReadWithSmallerBuffer(Span<byte> dstBuffer, long byteOffset, int byteCountToRead, bool zeroFillLostChunks, CancellationToken token)
        {
            // The pause handle is disposed when the method exits, including by an exception, so
            // the whole chunked pass runs inside it.
            using var pause = ObservationPauser.BeginPause();
            int totalBytesRead = 0;
            int remainingBytes = byteCountToRead;

            while (remainingBytes > 0)
            {
                token.ThrowIfCancellationRequested();
                long currentOffset = byteOffset + totalBytesRead;
                // 262144 bytes is 256 KiB. A 600000-byte request becomes chunks of 262144, 262144
                // and 75712 bytes.
                int chunkSize = Math.Min(262144, remainingBytes);

                var chunk = dstBuffer.Slice(totalBytesRead, chunkSize);
                // The sector index of the chunk start keys the retry decisions and the lost-block
                // records. With 512-byte sectors, offset 524288 is sector 1024.
                long sectorNumber = currentOffset / SectorSize;
                var (bytesRead, loss) = TryReadWithRetries(chunk, currentOffset, BlockType.Default, sectorNumber, token);

                if (loss is null)
                {
                    totalBytesRead += bytesRead;
                    remainingBytes -= bytesRead;

                    // Only bytesRead is counted, so the next pass starts right after the data
                    // actually returned and reads into this zeroed tail again.
                    if (bytesRead < chunkSize)
                    {
                        ILoggerExtension.LogWarning(__Logger, $"Partial chunk read from device {Model}: got {bytesRead} of {chunkSize} bytes at offset {currentOffset}");
                        chunk.Slice(bytesRead).Fill(0);
                        ILoggerExtension.LogWarning(__Logger, $"Filled remaining {chunkSize - bytesRead} bytes with zeros at offset {currentOffset + bytesRead}");
                    }
                }
                else
                {
                    ILoggerExtension.LogError(__Logger, $"Failed to read chunk after {__RetryDelaysInSeconds.Count} retries from device {Model} at offset {currentOffset} ({loss.ErrorType})");
                    // The loss is recorded before any abort decision, so even a chunk that ends
                    // the read with an exception shows up in the recovery service.
                    DeviceErrorRecoveryService.RecordLostBlock(NameId, sectorNumber, loss);

                    // Example: with MaxConsecutiveFailedReadChunks 3, the third lost chunk in a
                    // row throws; 0 disables the check. Any successful read or write in between
                    // resets the streak.
                    __ConsecutiveFailedReadChunks++;
                    if (__Tuning.MaxConsecutiveFailedReadChunks > 0
                        && __ConsecutiveFailedReadChunks >= __Tuning.MaxConsecutiveFailedReadChunks)
                    {
                        ILoggerExtension.LogError(__Logger, $"Source {Model} failed {__ConsecutiveFailedReadChunks} consecutive chunks through offset {currentOffset}; aborting instead of zero-filling the rest of the device.");
                        throw loss;
                    }
                    // After the count check, the time since the first unrecovered failure can also
                    // abort the whole read.
                    GuardAgainstStalledDevice("read", currentOffset, chunkSize);

                    // Strict reads stop at the first lost chunk, after the loss has been recorded
                    // and both abort checks have run.
                    if (!zeroFillLostChunks)
                        throw loss;

                    // The whole chunk counts as read, so the return value does not tell
                    // zero-filled data from real data.
                    chunk.Fill(0);
                    totalBytesRead += chunkSize;
                    remainingBytes -= chunkSize;
                }
            }

            // On normal loop exit every byte of the range has been counted, real or zero-filled,
            // so success is recorded here even when some chunks were lost.
            if (totalBytesRead == byteCountToRead)
            {
                DeviceErrorRecoveryService.RecordSmallBufferSuccessfulOperation(NameId);
                ILoggerExtension.LogInformation(__Logger, $"Successfully read all {byteCountToRead} bytes from device {Model} using small buffer.");
            }
            else if (totalBytesRead > 0)
            {
                DeviceErrorRecoveryService.RecordSmallBufferSuccessfulOperation(NameId);
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Makes up to Count+1 attempts for one chunk, refreshing the connection and backing off
        /// between failures. It returns the byte count on the first non-empty read. It returns zero
        /// with the last error when the recovery service declines a retry or attempts run out.
        /// Example: three delay entries give attempts 0 to 3.
        /// </summary>
        private (int Bytes, IOErrorException? Error) TryReadWithRetries(Span<byte> buffer, long byteOffset, BlockType blockType, long sectorNumber, CancellationToken token)
        {
            int attempt = 0;
            int maxRetries = __RetryDelaysInSeconds.Count;
            IOErrorException? lastError = null;

            while (attempt <= maxRetries)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    __Stream!.Seek(byteOffset, SeekOrigin.Begin);
                    int read = __Stream.Read(buffer);
                    if (read > 0)
                    {
                        RegisterSuccessfulOperation();
                        return (read, null);
                    }

                    // An empty read is retried at once, with no delay or refresh, and still uses
                    // up an attempt through the finally block. If every attempt reads nothing, the
                    // method falls through to the generic error at the end.
                    continue;
                }
                catch (Exception ex)
                {
                    RegisterFailedAttempt();
                    ILoggerExtension.LogError(__Logger, ex, $"Error reading from device {Model} at offset {byteOffset}, attempt {attempt + 1}/{maxRetries}");

                    // Cancellation is a stop signal, not a media failure: stop retrying and let
                    // the caller surface the cancellation rather than recording a bad block or
                    // zero-filling over it.
                    token.ThrowIfCancellationRequested();

                    // Reconnects before deciding, so the null check below shows whether the device
                    // could be reopened; the refresh itself never throws.
                    RefreshDeviceConnection();

                    token.ThrowIfCancellationRequested();

                    // If no stream -> device not available
                    if (__Stream == null)
                    {
                        ILoggerExtension.LogWarning(__Logger, $"Device {Model} connection lost during read at offset {byteOffset}. Attempt => {attempt}");
                        // last chance
                        if (attempt >= maxRetries)
                        {
                            // A device that cannot be reopened by the last attempt is thrown as
                            // device-not-found rather than returned as a lost chunk.
                            throw IOErrorException.CreateDeviceNotFound(Model, "read", byteOffset, buffer.Length);
                        }

                        // Waits and tries again; the next Seek on the still-null stream throws
                        // back into this handler, which refreshes once more.
                        Delay(attempt, token);
                        continue;
                    }

                    // Errors already typed by the stream keep their classification; others are
                    // wrapped so the recovery service and callers see an IOErrorException.
                    IOErrorException ioError = ex is IOErrorException typed
                        ? typed
                        : IOErrorException.CreateWithWin32ErrorData(Model, "read", byteOffset, buffer.Length, ex);
                    lastError = ioError;

                    // Each failure is reported with its sector and block type, and the recovery
                    // service can end retrying before the attempts run out.
                    if (!DeviceErrorRecoveryService.ShouldRetryAfterError(NameId, sectorNumber, blockType, ioError))
                    {
                        ILoggerExtension.LogError(__Logger, $"Fatal I/O error encountered on device {Model} at offset {byteOffset}. No further retries suggested.");
                        return (0, lastError);
                    }

                    if (attempt >= maxRetries)
                    {
                        ILoggerExtension.LogError(__Logger, $"Max read retries reached for device {Model} at offset {byteOffset}");
                        return (0, lastError);
                    }

                    // Delay uses the current attempt index before the finally block increments it,
                    // so the first backoff is the table entry for attempt 0.
                    Delay(attempt, token);
                    continue;
                }
                finally
                {
                    // Runs on every path, including continue, so each loop pass consumes exactly
                    // one attempt.
                    attempt++;
                }
            }

            ILoggerExtension.LogError(__Logger, $"All {maxRetries} read attempts failed for device {Model} at offset {byteOffset}");
            return (0, lastError ?? IOErrorException.CreateWithWin32ErrorMessage(Model, "read", byteOffset, buffer.Length, $"Failed to read chunk after {maxRetries} retries"));
        }

        /// <summary>
        /// Reconnects only when the stream is already null; an open but failing stream is left
        /// alone.
        /// </summary>
        private void CheckDeviceStreamOpen()
        {
            if (__Stream == null)
            {
                ILoggerExtension.LogWarning(__Logger, $"Device {Model} connection lost, attempting to refresh connection");
                // Attempt to refresh connection
                RefreshDeviceConnection();
            }
        }

        /// <summary>
        /// Whole-block write with retries that falls back to 256 KiB chunks. Before writing it
        /// takes the device lock, unmounts if needed and caps the length at the device end. It
        /// returns the capped length when it does not throw.
        /// </summary>
        public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
        {
            // IsReadOnly reads the current stream, so this check expects the stream to be open at
            // entry.
            if (IsReadOnly)
                throw new ReadOnlyException("Target device is in read only mode");

            if (!__DeviceLock.IsLocked)
            {
                ILoggerExtension.LogWarning(__Logger, "Write requested while device is not locked. Attempting to lock.");
                // The Lock result is not checked here; a later refresh with write intent tries to
                // lock again.
                __DeviceLock.Lock();
            }

            // If device is mounted then unmount it
            if (IsMount)
            {
                ILoggerExtension.LogInformation(__Logger, "Device is mounted; unmounting before write.");
                // UnMount does nothing unless the device lock is held, so a failed Lock above
                // leaves the volume mounted.
                UnMount();
            }

            if (!__Stream!.CanWrite)
                throw new ReadOnlyException($"Device {Model} is opened read-only after reconnection.");

            // Example: SizeInBytes 1000, offset 900 and a 512-byte buffer write 100 bytes.
            int byteCountToWrite = srcBuffer.Length + byteOffset > SizeInBytes ? (int)(SizeInBytes - byteOffset) : srcBuffer.Length;
            srcBuffer = srcBuffer.Slice(0, byteCountToWrite);

            // After the one-way switch, writes skip the whole-block attempt entirely.
            if (__UseWriteSmallBuffer)
                return WriteWithSmallerBuffer(srcBuffer, byteOffset, token);

            // __MaxRetries 2 means attempts 0, 1 and 2, with a backoff and reconnect after each of
            // the first two failures.
            for (int i = 0; i <= __MaxRetries; i++)
            {
                token.ThrowIfCancellationRequested();
                // The lock is held across the write, the backoff and the reconnect, so other I/O
                // on this Disk waits for the whole retry cycle.
                lock (__IOLock)
                {
                    try
                    {
                        __Stream.Seek(byteOffset, SeekOrigin.Begin);
                        __Stream.Write(srcBuffer);
                        // Flushing inside the try makes a failure while pushing data out count as
                        // a failed attempt for this block.
                        __Stream.Flush();
                        // Both write counters are reset only here and after chunk writes, not in
                        // RegisterSuccessfulOperation.
                        __ConsecutiveWriteBlockFailures = 0;
                        __ConsecutiveSkippedWriteChunks = 0;
                        RegisterSuccessfulOperation();
                        return srcBuffer.Length;
                    }
                    catch (Exception ex)
                    {
                        RegisterFailedAttempt();
                        ILoggerExtension.LogError(__Logger, ex, $"[Write {i}] {ex.Message}");

                        if (i == __MaxRetries)
                        {
                            // A dead handle/stream is not a few-sector fault: skip the small-buffer
                            // fallback (it would only repeat the same failure per chunk).
                            if (__Stream == null || __Handle == IntPtr.Zero)
                                throw IOErrorException.CreateDeviceNotFound(Model, "write", byteOffset, byteCountToWrite);

                            ILoggerExtension.LogWarning(__Logger, $"Whole-block write failed after {__MaxRetries} retries on device {Model} at offset {byteOffset}; falling back to small-buffer write.");

                            break;
                        }

                        Delay(i, token);
                        // Write intent makes the refresh relock the device and unmount it again
                        // after reopening.
                        RefreshDeviceConnection(DeviceRefreshIntent.Write);
                    }
                }
            }

            // Whole-block copy failed even after reconnects. Consecutive misses are
            // tracked on purpose: a few misclassified irrelevant bad-block sectors
            // should not derail the copy, but a wiped/foreign destination (the bug
            // driving this logic — free space offered as read-only and skipped by
            // the free-space copy) must stop switching into the far slower path.
            RegisterWholeBlockWriteFailure();
            // The chunked fallback runs for this block even below the switch threshold; the
            // threshold only decides whether later writes skip the whole-block attempt. Example:
            // with SmallBufferSwitchThreshold 2, two whole-block failures with no whole-block
            // success between them turn the switch on.
            return WriteWithSmallerBuffer(srcBuffer, byteOffset, token);
        }

        /// <summary>
        /// Single attempt with no retry, chunking or length capping. It still takes the lock and
        /// unmounts first. A disposed stream is mapped to device-not-found, and other non-IOError
        /// failures are wrapped.
        /// </summary>
        public int WriteOnce(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();

            // The read-only check is skipped when the stream is null, so a closed device first
            // gets the reconnect below.
            if (__Stream != null && IsReadOnly)
                throw new ReadOnlyException("Target device is in read only mode");

            if (!__DeviceLock.IsLocked)
            {
                ILoggerExtension.LogWarning(__Logger, "Write requested while device is not locked. Attempting to lock.");
                __DeviceLock.Lock();
            }

            if (IsMount)
            {
                ILoggerExtension.LogInformation(__Logger, "Device is mounted; unmounting before write.");
                UnMount();
            }

            CheckDeviceStreamOpen();

            if (__Stream == null)
                throw IOErrorException.CreateDeviceNotFound(Model, "write", byteOffset, srcBuffer.Length);

            if (!__Stream.CanWrite)
                throw new ReadOnlyException($"Device {Model} is opened read-only after reconnection.");

            try
            {
                lock (__IOLock)
                {
                    __Stream.Seek(byteOffset, SeekOrigin.Begin);
                    __Stream.Write(srcBuffer);
                    __Stream.Flush();
                }

                RegisterSuccessfulOperation();
                return srcBuffer.Length;
            }
            catch (ObjectDisposedException)
            {
                throw IOErrorException.CreateDeviceNotFound(Model, "write", byteOffset, srcBuffer.Length);
            }
            catch (Exception ex) when (ex is not IOErrorException)
            {
                ILoggerExtension.LogWarning(__Logger, ex, $"Failed to write to device {Model} at offset {byteOffset}");
                throw IOErrorException.CreateWithWin32ErrorData(Model, "write", byteOffset, srcBuffer.Length, ex);
            }
        }

        /// <summary>
        /// Switches into the small-buffer write path after
        /// <see cref="DiskIoTuning.SmallBufferSwitchThreshold"/> consecutive whole-block
        /// failures. A single failure is tolerated (bad-block sectors can be misclassified
        /// and a single sector in a large block would re-block the copy); consecutive
        /// failures mean the destination path itself is broken.
        /// </summary>
        private void RegisterWholeBlockWriteFailure()
        {
            // Once the switch is on, the counter stops growing.
            if (__UseWriteSmallBuffer)
                return;

            // Pre-increment means a threshold of 1 switches on the first failure.
            if (++__ConsecutiveWriteBlockFailures >= __Tuning.SmallBufferSwitchThreshold)
            {
                ILoggerExtension.LogInformation(__Logger, $"Switching to small buffer write mode for device {Model} after {__ConsecutiveWriteBlockFailures} consecutive whole-block failures");
                __UseWriteSmallBuffer = true;
            }
        }

        /// <summary>
        /// Writes 256 KiB chunks, each with its own retries. A chunk that still fails is thrown, or
        /// skipped and recorded as lost when continue-on-error is on and the error is a media
        /// error. Every pass advances by a full chunk or throws, so a normal return equals
        /// srcBuffer.Length.
        /// </summary>
        private int WriteWithSmallerBuffer(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token)
        {
            using var pause = ObservationPauser.BeginPause();
            int totalBytesWritten = 0;
            int remainingBytes = srcBuffer.Length;

            while (remainingBytes > 0)
            {
                token.ThrowIfCancellationRequested();
                long currentOffset = byteOffset + totalBytesWritten;
                int chunkSize = Math.Min(262144, remainingBytes);

                var chunk = srcBuffer.Slice(totalBytesWritten, chunkSize);
                long sectorNumber = currentOffset / SectorSize;
                IOErrorException? lastError = TryWriteWithRetries(chunk, currentOffset, sectorNumber, token);

                if (lastError is null)
                {
                    totalBytesWritten += chunkSize;
                    remainingBytes -= chunkSize;
                }
                else
                {
                    ILoggerExtension.LogError(__Logger, $"Failed to write chunk after {__RetryDelaysInSeconds.Count} retries to device {Model} at offset {currentOffset} ({lastError.ErrorType})");

                    // A non-media error or a disabled continue-on-error ends the write at the
                    // first failed chunk, with nothing recorded as lost.
                    if (!__Tuning.ContinueWriteOnError || !lastError.IsMediaError)
                        throw lastError;

                    // Example: with MaxConsecutiveSkippedWriteChunks 4, the fourth skipped chunk
                    // in a row throws; 0 disables the limit.
                    __ConsecutiveSkippedWriteChunks++;
                    if (__Tuning.MaxConsecutiveSkippedWriteChunks > 0
                        && __ConsecutiveSkippedWriteChunks >= __Tuning.MaxConsecutiveSkippedWriteChunks)
                    {
                        ILoggerExtension.LogError(__Logger, $"Target {Model} rejected {__ConsecutiveSkippedWriteChunks} consecutive chunks through offset {currentOffset}; aborting instead of skipping the rest of the device.");
                        throw lastError;
                    }
                    GuardAgainstStalledDevice("write", currentOffset, chunkSize);

                    ILoggerExtension.LogWarning(__Logger, $"Skipping unwritable chunk on device {Model} at offset {currentOffset} ({chunkSize} bytes); continue-on-error enabled.");
                    // Recorded only after both abort checks pass, unlike the read path, which
                    // records before them.
                    DeviceErrorRecoveryService.RecordLostBlock(NameId, sectorNumber, lastError);
                    // Skipped bytes count as written, so the return value does not show the gap.
                    totalBytesWritten += chunkSize;
                    remainingBytes -= chunkSize;
                }
            }

            return totalBytesWritten;
        }

        /// <summary>
        /// Same attempt scheme as TryReadWithRetries, but it returns null on success instead of a
        /// byte count. A chunk counts as written once Write and Flush return without throwing.
        /// </summary>
        private IOErrorException? TryWriteWithRetries(ReadOnlySpan<byte> buffer, long byteOffset, long sectorNumber, CancellationToken token)
        {
            int attempt = 0;
            int maxRetries = __RetryDelaysInSeconds.Count;
            IOErrorException? lastError = null;

            while (attempt <= maxRetries)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    lock (__IOLock)
                    {
                        __Stream!.Seek(byteOffset, SeekOrigin.Begin);
                        __Stream.Write(buffer);
                        __Stream.Flush();
                    }
                    __ConsecutiveSkippedWriteChunks = 0;
                    RegisterSuccessfulOperation();

                    return null;
                }
                catch (Exception ex)
                {
                    RegisterFailedAttempt();
                    var ioError = ex as IOErrorException
                        ?? IOErrorException.CreateWithWin32ErrorData(Model, "write", byteOffset, buffer.Length, ex);
                    ILoggerExtension.LogError(__Logger, ex, $"Error writing to device {Model} at offset {byteOffset}, attempt {attempt + 1}/{maxRetries + 1}");

                    // Cancellation is a stop signal, not a media failure: do not reconnect-refresh
                    // or surface it as a bad block.
                    token.ThrowIfCancellationRequested();

                    RefreshDeviceConnection(DeviceRefreshIntent.Write);

                    token.ThrowIfCancellationRequested();

                    // Lost the stream during a retry: keep retrying until the last attempt,
                    // then report device-not-found rather than a generic write failure.
                    if (__Stream == null)
                    {
                        ILoggerExtension.LogWarning(__Logger, $"Device {Model} connection lost during write at offset {byteOffset}. Attempt => {attempt}");
                        // On the last attempt a lost stream is thrown as device-not-found; earlier
                        // attempts fall through to the backoff below.
                        if (attempt >= maxRetries)
                        {
                            throw IOErrorException.CreateDeviceNotFound(Model, "write", byteOffset, buffer.Length);
                        }
                    }
                    else
                    {
                        lastError = ioError;
                        // Ends retrying when the recovery service declines or the attempt budget
                        // is spent. The error is returned, not thrown, so the caller decides
                        // whether to skip the chunk.
                        if (!DeviceErrorRecoveryService.ShouldRetryAfterError(NameId, sectorNumber, BlockType.Default, ioError)
                            || attempt >= maxRetries)
                        {
                            ILoggerExtension.LogError(__Logger, $"I/O error ({ioError.ErrorType}) on device {Model} at offset {byteOffset}; no further write retries.");
                            return lastError;
                        }
                    }

                    // Reached after a lost stream that still has attempts left and after a
                    // retryable error.
                    Delay(attempt, token);
                    continue;
                }
                finally
                {
                    attempt++;
                }
            }

            ILoggerExtension.LogError(__Logger, $"All {maxRetries} write attempts failed for device {Model} at offset {byteOffset}");
            return lastError ?? IOErrorException.CreateWithWin32ErrorMessage(Model, "write", byteOffset, buffer.Length, $"Failed to write chunk after {maxRetries} retries");
        }

        /// <summary>
        /// Lock and Unlock take __IOLock, so the lock state cannot change in the middle of a write
        /// attempt or a reconnect.
        /// </summary>
        public bool Lock() { lock (__IOLock) { return __DeviceLock.Lock(); } }

        public void Unlock() { lock (__IOLock) { __DeviceLock.Unlock(); } }

        /// <summary>
        /// Closes the device through the operation service, passing whether the partition table was
        /// readable, then releases the device lock and drops the stream and handle. Afterwards
        /// IsDeviceAttached returns false.
        /// </summary>
        public void Dispose()
        {
            lock (__IOLock)
            {
                __DeviceOperationService.CloseDevice(__Stream!, IsPartitionTableReadable);
                Unlock();
                __Stream?.Dispose();
                __Stream = null;
                __Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// No-op unless the device is both mounted and locked; a detached device raises
        /// DeviceNotFoundException instead of reaching the mount service.
        /// </summary>
        public void UnMount()
        {
            lock (__IOLock)
            {
                if (IsMount && __DeviceLock.IsLocked)
                {
                    if (!IsDeviceAttached())
                        throw new DeviceNotFoundException(DriveNotFoundMessage(Model));

                    __DeviceMountService.UnMount(__Handle, __FilePath);
                    IsMount = false;
                }
            }
        }

        /// <summary>
        /// Returns silently when the device is already mounted or not locked, so mounting needs the
        /// device lock held through this Disk.
        /// </summary>
        public void Mount()
        {
            lock (__IOLock)
            {
                if (IsMount || !__DeviceLock.IsLocked)
                    return;


                if (!IsDeviceAttached())
                    throw new DeviceNotFoundException(DriveNotFoundMessage(Model));

                __DeviceMountService.Mount(__Handle);
                IsMount = true;
            }
        }

        /// <summary>
        /// True only when the unreadable-drives registry has no reason recorded for this path; the
        /// value is handed to CloseDevice on dispose and reconnect.
        /// </summary>
        private bool IsPartitionTableReadable =>
            __UnreadableDrives.ReasonOf(__FilePath) == UnreadableReason.None;

        /// <summary>
        /// Probes the device by reading the stream length; any exception, or a null stream, counts
        /// as detached.
        /// </summary>
        public bool IsDeviceAttached()
        {
            if (__Stream == null)
                return false;

            try
            {
                var _ = __Stream.Length;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Opens the device and reads sector size, length and mount state from it. A missing device
        /// path becomes DeviceNotFoundException; any other failure is logged, disposes the stream
        /// and is rethrown.
        /// </summary>
        private void InitializeDevice(string model)
        {
            try
            {

                OpenDeviceStream();

                SectorSize = __Stream!.SectorSize;
                SizeInBytes = __Stream.Length;
                __Stream?.SetDeviceName(Model); // Required for Linux Mount
                // Mount state is queried with the handle captured by OpenDeviceStream.
                IsMount = __DeviceOperationService.IsMount(__Handle);
            }
            catch (FileNotFoundException)
            {
                throw new DeviceNotFoundException(DriveNotFoundMessage(model));
            }
            catch (Exception ex)
            {
                ILoggerExtension.LogError(__Logger, ex, "Error while initializing device.");
                __Stream?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A null stream from the operation service becomes DeviceNotFoundException. The native
        /// handle is captured on success so mount calls use the current stream.
        /// </summary>
        private void OpenDeviceStream()
        {
            __Stream = __DeviceOperationService.OpenDevice(__FilePath, __Mode);
            if (__Stream == null)
                throw new DeviceNotFoundException(DriveNotFoundMessage(Model));
            __Handle = __Stream.NativeHandle;
        }

        /// <summary>
        /// Closes and reopens the device under __IOLock and never throws: any failure is logged.
        /// The old stream is cleared before reopening, so a failed reopen leaves it null. With
        /// write intent it also relocks and unmounts, so the next write attempt meets the same
        /// preconditions as Write.
        /// </summary>
        private void RefreshDeviceConnection(DeviceRefreshIntent intent = DeviceRefreshIntent.Read)
        {
            try
            {
                ILoggerExtension.LogInformation(__Logger, "Attempting to refresh connection to device {Model}", Model);

                lock (__IOLock)
                {
                    // Close existing connection
                    if (__Stream != null)
                    {
                        __DeviceOperationService.CloseDevice(__Stream, IsPartitionTableReadable);
                        __Stream = null;
                    }

                    // Re-open the device
                    // Wait a bit to let Windows release the device
                    Thread.Sleep(__Tuning.ReconnectDelayMs);
                    // Reopening follows the ReconnectDelayMs sleep, which is spent holding
                    // __IOLock, so other I/O on this Disk waits for it too.
                    OpenDeviceStream();
                    // Update properties again if needed
                    __Stream?.SetDeviceName(Model); // Required for Linux Mount
                    IsMount = __DeviceOperationService.IsMount(__Handle);

                    if (intent == DeviceRefreshIntent.Write)
                    {
                        // Locks only if not already locked. A failed lock is logged, and the
                        // unmount below is then skipped because it requires the lock.
                        if (!__DeviceLock.IsLocked && !__DeviceLock.Lock())
                        {
                            ILoggerExtension.LogWarning(__Logger, "Failed to lock device {Model} after refresh", Model);
                        }

                        if (__DeviceLock.IsLocked && IsMount)
                        {
                            try
                            {
                                __DeviceMountService.UnMount(__Handle, __FilePath);
                                IsMount = false;
                            }
                            catch (Exception unmountEx)
                            {
                                ILoggerExtension.LogWarning(__Logger, unmountEx, "Failed to unmount device {Model} after refresh.", Model);
                                // After a failed unmount, the mount state is queried again rather
                                // than assumed.
                                IsMount = __DeviceOperationService.IsMount(__Handle);
                            }
                        }
                    }

                    ILoggerExtension.LogInformation(__Logger, "Successfully refreshed connection to device {Model}", Model);
                }
            }
            catch (Exception ex)
            {
                ILoggerExtension.LogError(__Logger, ex, "Failed to refresh connection to device {Model}: {Error}", Model, ex.Message);
            }
        }

        /// <summary>
        /// Only RegisterSuccessfulOperation clears this timestamp, and the ??= keeps the earliest
        /// failure time.
        /// </summary>
        private void RegisterFailedAttempt() =>
            // Persist across delay attempts and connection refreshes until a byte can actually be counted.
            // A handle or ultimately failed chunk alone must not count as recovery.
            __FailingSince ??= Stopwatch.GetTimestamp();

        /// <summary>
        /// Called after any successful read or write. It clears the read-chunk streak and the stall
        /// clock and reports success to the recovery service; the write counters are reset
        /// elsewhere.
        /// </summary>
        private void RegisterSuccessfulOperation()
        {
            __ConsecutiveFailedReadChunks = 0;
            __FailingSince = null;
            DeviceErrorRecoveryService.RecordSuccessfulOperation(NameId);
        }

        private void GuardAgainstStalledDevice(string operation, long byteOffset, int byteCount)
        {
            // Disabled when the limit is zero or negative, or when no failure has been registered
            // since the last success.
            if (__Tuning.MaxTimeWithoutProgress <= TimeSpan.Zero
                || __FailingSince is not { } stallStart)
                return;

            // Example: with MaxTimeWithoutProgress of 5 minutes and the first failure 6 minutes
            // ago, the call throws with 00:06:00 in the message.
            var elapsed = Stopwatch.GetElapsedTime(stallStart);
            if (elapsed < __Tuning.MaxTimeWithoutProgress)
                return;

            var elapsedText = elapsed.ToString(@"hh\:mm\:ss");
            ILoggerExtension.LogError(__Logger, $"Device {Model} has not completed an operation for {elapsedText}; aborting at offset {byteOffset} instead of working through the rest of the device.");
            throw IOErrorException.CreateWithWin32ErrorMessage(Model, operation, byteOffset, byteCount, $"Device stopped responding: no successful {operation} for {elapsedText}");
        }

        private void Delay(int attempt, CancellationToken token)
        {
            // Looks up the backoff in milliseconds by attempt index and falls back to the default
            // for missing indexes. With entries for 0 and 1, attempt 2 waits
            // __DefaultRetryDelayMs.
            int delayBeforeNextTry = __RetryDelaysInSeconds.GetValueOrDefault(attempt, __DefaultRetryDelayMs);
            // WaitHandle.WaitOne returns true only when the token is signaled (cancelled);
            // a normal timeout returns false. Observe cancellation so a stop during a
            // retry backoff throws OperationCanceledException instead of being treated
            // as a device/media failure.
            if (token.WaitHandle.WaitOne(delayBeforeNextTry))
                token.ThrowIfCancellationRequested();
        }
        #endregion
    }
}
