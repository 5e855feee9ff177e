/*
 * Finds the machine UUID in the raw SMBIOS table returned by GetSystemFirmwareTable. GetSystemUuid
 * calls it twice, first for the size and then to fill a buffer, and passes the bytes to
 * ParseSystemUuid, which walks the structures until the first System Information one. Malformed
 * data gives null, and a missing or too-short UUID field gives NoUuid.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeZa.Infrastructure.Native;

internal static class WinSmbios
{
    private const uint RawSmbiosProvider = 0x52534D42; // 'RSMB'
    private const int TableLengthOffset = 4;
    private const int TableDataOffset = 8;
    private const int StructureHeaderLength = 4;
    private const byte SystemInformationType = 1;
    private const byte EndOfTableType = 127;
    private const int UuidOffset = 8;
    private const int UuidLength = 16;
    private const string NoUuid = "00000000-0000-0000-0000-000000000000";

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint GetSystemFirmwareTable(
        uint firmwareTableProviderSignature,
        uint firmwareTableId,
        [Out] byte[] firmwareTableBuffer,
        uint bufferSize);

    public static string GetSystemUuid()
    {
        var requiredSize = GetSystemFirmwareTable(RawSmbiosProvider, 0, null, 0);

        if (requiredSize == 0)
            return null;

        var buffer = new byte[requiredSize];

        var bytesWritten = GetSystemFirmwareTable(
            RawSmbiosProvider,
            0,
            buffer,
            requiredSize);

        // A count above the first size means the table grew between calls and the buffer holds
        // only part of it.
        if (bytesWritten == 0 || bytesWritten > requiredSize)
            return null;

        return ParseSystemUuid(buffer);
    }

    public static string ParseSystemUuid(byte[] data)
    {
        if (data == null || data.Length < TableDataOffset)
            return null;

        var tableLength = BitConverter.ToUInt32(data, TableLengthOffset);

        // Example: a table length of 100 needs at least 108 bytes.
        if (TableDataOffset + tableLength > data.Length)
            return null;

        var end = TableDataOffset + (int)tableLength;

        var offset = TableDataOffset;

        while (offset + StructureHeaderLength <= end)
        {
            var type = data[offset];
            var length = data[offset + 1];

            // A length shorter than the 4-byte header, or one that reaches past end, marks the
            // data as malformed.
            if (length < StructureHeaderLength || offset + length > end)
                return null;

            if (type == SystemInformationType)
            {
                if (length < UuidOffset + UuidLength)
                    return NoUuid;

                var guid = new Guid(data.AsSpan(
                    offset + UuidOffset,
                    UuidLength));

                return guid.ToString().ToUpperInvariant();
            }

            if (type == EndOfTableType)
                return NoUuid;

            offset = SkipStrings(data, offset + length, end);
        }

        if (offset != end)
            return null;

        return NoUuid;
    }

    /// <summary>
    /// Strings end at a double zero byte. Example: 'a',0,0 at offset 10 stops the scan at 11 and
    /// returns 13, the start of the next structure.
    /// </summary>
    private static int SkipStrings(byte[] data, int offset, int end)
    {
        while (offset + 1 < end &&
               (data[offset] != 0 || data[offset + 1] != 0))
        {
            offset++;
        }

        return offset + 2;
    }
}
