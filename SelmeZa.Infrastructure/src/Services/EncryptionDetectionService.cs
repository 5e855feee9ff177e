/*
 * Estimates how much of a byte range on a disk falls in partitions whose boot sector carries the
 * BitLocker signature. GetEncryptedSpacePercentage intersects the range with each allocated
 * partition. Only for overlapping partitions does it open the device read-only and read the
 * partition's first 512 bytes, looking for the signature at offset 3. The overlapping bytes of
 * detected partitions are summed and divided by the range length. A partition whose sector can't
 * be read counts as unencrypted, and invalid input or an exception gives 0.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using System.Text;

namespace SelmeZa.Infrastructure.Services;

/// <summary>
/// Service for detecting disk encryption (BitLocker)
/// </summary>
public class EncryptionDetectionService : IEncryptionDetectionService
{
    private readonly IDeviceOperation __DeviceOperation;
    private readonly ILogger<EncryptionDetectionService> __Logger;

    /// <summary>
    /// These are eight ASCII bytes, matched at bytes 3 to 10 of the boot sector, the OEM ID field
    /// in NTFS and FAT layouts.
    /// </summary>
    private static readonly byte[] BITLOCKER_SIGNATURE = Encoding.ASCII.GetBytes("-FVE-FS-");

    public EncryptionDetectionService(IDeviceOperation deviceOperation, ILogger<EncryptionDetectionService> logger)
    {
        __DeviceOperation = deviceOperation;
        __Logger = logger;
    }

    /// <summary>
    /// Calculates the percentage of encrypted space within a specific address range
    /// </summary>
    /// <param name="deviceInfo">Device information</param>
    /// <param name="rangeStart">Start offset of the range</param>
    /// <param name="rangeLength">Length of the range</param>
    /// <returns>Percentage from 0.0 to 100.0 representing encrypted space in the range</returns>
    public double GetEncryptedSpacePercentage(DeviceInfo deviceInfo, long rangeStart, long rangeLength)
    {
        // A negative start or a non-positive length returns 0 before anything is read, which also
        // keeps the division below from dividing by zero.
        if (rangeLength <= 0 || rangeStart < 0)
        {
            return 0d;
        }

        try
        {
            if (deviceInfo == null)
            {
                __Logger.LogWarning("DeviceInfo is null");
                return 0d;
            }

            // have no partitions
            if (deviceInfo.Partitions.Any() is false)
            {
                return 0d;
            }

            // The range is half-open, [rangeStart, rangeEnd).
            var rangeEnd = rangeStart + rangeLength;
            long encryptedBytesInRange = 0;

            foreach (var partition in deviceInfo.Partitions)
            {
                if (partition.IsUnallocatedSpace)
                {
                    continue;
                }

                var partitionStart = (long)partition.StartOffset;
                var partitionEnd = partitionStart + (long)partition.TotalSpace;

                // Calculate overlap between partition and range
                var overlapStart = Math.Max(partitionStart, rangeStart);
                // Example: a partition at 1,048,576 with 10,485,760 bytes ends at 11,534,336.
                // Against a range from 0 to 5,242,880, the overlap runs from 1,048,576 to
                // 5,242,880, which is 4,194,304 bytes.
                var overlapEnd = Math.Min(partitionEnd, rangeEnd);

                if (overlapStart >= overlapEnd)
                {
                    continue; // No overlap
                }

                // This check comes after the overlap test, so the device is opened only for
                // overlapping partitions. Each check opens and closes the device separately.
                if (IsPartitionEncrypted(deviceInfo.DevicePath, partition) == false)
                {
                    continue;
                }

                var overlapSize = overlapEnd - overlapStart;
                encryptedBytesInRange += overlapSize;
                __Logger.LogInformation("Detected encrypted partition in range: {Partition} ({FileSystem}), overlap: {OverlapSize} bytes", partition.Letter, partition.FileSystem, overlapSize);
            }

            // Continuing the example, 4,194,304 × 100 / 5,242,880 gives 80.0 when that partition
            // is encrypted.
            var percentage = (encryptedBytesInRange * 100.0) / rangeLength;
            __Logger.LogInformation("Device {DevicePath} range [{RangeStart}..{RangeEnd}]: {Percentage:F2}% encrypted space", deviceInfo.DevicePath, rangeStart, rangeEnd, percentage);

            return percentage;
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error detecting encryption on device within range");
            return 0d;
        }
    }

    /// <summary>
    /// Check if partition is encrypted by analyzing its boot sector
    /// </summary>
    private bool IsPartitionEncrypted(string devicePath, PartitionInfo partition)
    {
        DeviceStream? deviceStream = null;

        try
        {
            // Open device in read-only mode
            deviceStream = __DeviceOperation.OpenDevice(devicePath, OpenMode.ReadOnly);
            if (deviceStream == null)
            {
                __Logger.LogWarning("Could not open device {DevicePath}", devicePath);
                return false;
            }

            // Read first sector of partition (512 bytes)
            var buffer = new byte[512].AsSpan();
            // The partition's start offset is used directly as the device offset, so the read
            // lands on the partition's first sector.
            var offset = (long)partition.StartOffset;
            deviceStream.Seek(offset, SeekOrigin.Begin);

            var bytesRead = deviceStream.Read(buffer);
            // A single Read that returns fewer than 512 bytes counts as unreadable; the read is
            // not retried.
            if (bytesRead < 512)
            {
                __Logger.LogWarning("Could not read boot sector at offset {Offset}", offset);
                return false;
            }

            // Check for BitLocker signature "-FVE-FS-" at offset 3
            if (CheckSignature(buffer, 3, BITLOCKER_SIGNATURE))
            {
                __Logger.LogInformation("BitLocker detected on partition at offset {Offset}", offset);
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error checking partition encryption at offset {Offset}", partition.StartOffset);
            return false;
        }
        finally
        {
            if (deviceStream != null)
            {
                // Once the device is open, this runs on every path, including early returns and
                // exceptions.
                __DeviceOperation.CloseDevice(deviceStream, true);
            }
        }
    }

    private bool CheckSignature(Span<byte> buffer, int offset, byte[] signature)
    {
        // Offset 3 plus the 8-byte signature needs at least 11 bytes, which the 512-byte buffer
        // always has.
        if (offset + signature.Length > buffer.Length)
        {
            return false;
        }

        for (int i = 0; i < signature.Length; i++)
        {
            if (buffer[offset + i] != signature[i])
            {
                return false;
            }
        }

        return true;
    }
}
