/*
 * Emulates a storage device for testing, serving reads from a data source chosen by emulator type
 * and accepting writes only when the type is Memory. The constructor builds the source once: a
 * pattern, random or buffered reader for non-memory types, or one in-memory object used for both
 * reading and writing. Read and Write first wait for a configured delay, then forward to that
 * source. Locking and unlocking go through a DeviceLock bound to the emulator's NameId, and
 * Dispose releases the lock.
 */
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Infrastructure.Services.Emulators.Readable;
using SelmeZa.Infrastructure.Services.Wrappers;

using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace SelmeZa.Infrastructure.Services.Emulators;

internal class DeviceEmulator : IDevice
{
    private readonly IDeviceLockService        __DeviceLockService;
    private readonly int                       __WriteTimeMs;
    private readonly int                       __ReadTimeMs;
    private readonly IReadable?                 __NativeReadable;
    private readonly IWritable?                 __NativeWritable;
    private readonly DeviceLock                __DeviceLock;

    public long          SizeInBytes    { get;  }
    public int           SectorSize     { get;  }
    public string        Model          { get;  }
    public string        Serial         => "emu";
    public DeviceId      NameId         { get;  }

    /// <summary>
    /// Only the Memory emulator type assigns a writable source, so every other type reports
    /// read-only.
    /// </summary>
    public bool          IsReadOnly     => __NativeWritable is null;

    private DeviceEmulator(IDeviceLockService deviceLockService, string model, int sectorSize, long sizeInBytes,
                          EmulatorType emulatorType, int readTimeMs, int writeTimeMs)
    {
        __DeviceLockService = deviceLockService;
        SectorSize          =  sectorSize;
        SizeInBytes         =  sizeInBytes;
        Model               =  model;
        // Computed from this after SizeInBytes, SectorSize and Model are assigned, but before the
        // data sources exist.
        NameId              =  DeviceId.FromIDevice(this);

        // Every branch assigns __NativeReadable (unknown types fall to EmptyReadable), which is
        // why Read can use the null-forgiving operator.
        if (emulatorType != EmulatorType.Memory)
        {
            // RepeatableRandom seeds the generator with the byte sum of the model name in UTF-8, so two
            // emulators with the same model serve identical data across runs.
            __NativeReadable = emulatorType switch
                               {
                                   EmulatorType.Lba    => new LbaPatternReadable(sectorSize, sizeInBytes),
                                   EmulatorType.Random => new RandomPatternReadable(sizeInBytes),
                                   EmulatorType.RepeatableRandom => new BufferedReadable(
                                                                 sizeInBytes,
                                                                 GetRandomBytes(sizeInBytes, Encoding.UTF8.GetBytes(model).Sum(x => x))),
                                   _ => new EmptyReadable(sizeInBytes)
                               };
        }
        else
        {
            // Memory emulators are capped at 50 MiB (52,428,800 bytes), which keeps the int cast
            // below from overflowing.
            if (sizeInBytes > 50L * 1024 * 1024)
                throw new OverflowException("Emulator size overflow");

            var memory = new MemoryEmulatedDataSource((int)sizeInBytes, sectorSize);
            __NativeReadable = memory;
            __NativeWritable = memory;
        }


        __WriteTimeMs   = writeTimeMs;
        __ReadTimeMs    = readTimeMs;
        __DeviceLock    = new DeviceLock(deviceLockService, NameId);
    }

    /// <summary>
    /// With the defaults this gives an LBA-pattern device with 512-byte sectors, a size of
    /// long.MaxValue and no read or write delay.
    /// </summary>
    internal static IDevice CreateEmulator(IDeviceLockService deviceLockService, 
                                           string             model        = "Torvirix", 
                                           int                sectorSize   = 512,
                                           long               sizeInBytes  = long.MaxValue,
                                           EmulatorType       emulatorType = EmulatorType.Lba,
                                           int                readTimeMs   = 0,
                                           int                writeTimeMs  = 0)
    {
        return new DeviceEmulator(deviceLockService, model, sectorSize, sizeInBytes, emulatorType, readTimeMs, writeTimeMs); 
    }

    public int Read(Span<byte> dstBuffer, long byteOffset, CancellationToken token = default)
    {
        Sleep(__ReadTimeMs);
        return __NativeReadable!.Read(dstBuffer, byteOffset, token);
    }

    public int Write(ReadOnlySpan<byte> srcBuffer, long byteOffset, CancellationToken token = default)
    {
        Sleep(__WriteTimeMs);
        // On a read-only emulator nothing is stored, yet the full buffer length is returned, so a
        // caller sees the write as complete.
        return __NativeWritable?.Write(srcBuffer, byteOffset, token) ?? srcBuffer.Length;
    }

    /// <summary>
    /// Zero or negative delays skip waiting entirely.
    /// </summary>
    private void Sleep(int time)
    {
        if (time <= 0)
            return;

        // Delays under 10 ms busy-wait on Stopwatch instead of calling Thread.Sleep, which can
        // overshoot short waits.
        if (time < 10)
        {
            var ts = Stopwatch.GetTimestamp();
            while (Stopwatch.GetElapsedTime(ts).TotalMilliseconds < time);
        }
        else
        {
            Thread.Sleep(time);
        }
    }

    /// <summary>
    /// Disposing only releases the device lock.
    /// </summary>
    public void Dispose()
    {
        Unlock();
    }

    public bool      IsDeviceAttached()
    {
        // An emulator cannot be detached, so this always reports true.
        return true;
    }
    public bool  Lock()
    {
        return __DeviceLock.Lock();
    }
    public void  Unlock()
    {
        __DeviceLock.Unlock();
    }

    private static byte[] GetRandomBytes(long size, int seed)
    {
        // The buffer is capped at 2 MiB, so with the default size of long.MaxValue only 2,097,152
        // random bytes are generated.
        byte[] output = new byte[Math.Min(size, 2 * 1024 * 1024)];

        var rand = new Random(seed);
        rand.NextBytes(output);
        return output;
    }
}
