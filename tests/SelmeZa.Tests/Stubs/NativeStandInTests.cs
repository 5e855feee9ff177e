/*
 * Exercises the zip and hash services resolved from an InfrastructureHost, and each test gets a
 * fresh host whose folder is deleted on dispose. The zip test writes one entry across two separate
 * opens of the same archive. The second run appends at the byte offset where the first run
 * stopped, then the whole entry is read back. When a split size is set, reading starts from the
 * part file with the ".001" suffix. The hash test feeds part of the data to one hasher, builds a
 * second from the first one's saved state, and compares the final hex digest with
 * System.Security.Cryptography.
 */
using System.Security.Cryptography;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using SelmeZa.Tests.Infrastructure;
using Xunit;

namespace SelmeZa.Tests.Stubs;

/// <summary>
/// Zip archives and hashes through the program's own registrations, over the native stand-ins of
/// stubs/ (MinizipWrapper, WinServiceLib).
/// </summary>
public class NativeStandInTests : IDisposable
{
    private readonly InfrastructureHost __Host = new();

    public void Dispose()
    {
        __Host.Dispose();
        // The delete is recursive, so it removes everything the test wrote under the host's
        // folder.
        Directory.Delete(__Host.Folder, true);
    }

    private static byte[] Image(int size)
    {
        var data = new byte[size];
        // Only the first half is random, seeded by the size so every run gets the same bytes. For
        // example, Image(5_000_000) gives 2_500_000 random bytes followed by 2_500_000 zeros.
        new Random(size).NextBytes(data.AsSpan(0, size / 2));
        return data;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1_000_000)]
    public void ZipArchive_WrittenInTwoRunsThenRead_GivesTheSameBytes(long splitSize)
    {
        var files = __Host.Get<IFilesService>();
        var zip = __Host.Get<IZipService>();
        var path = __Host.PathOf("disk.zip");
        var data = Image(5_000_000);

        using (var archive = zip.OpenArchive(files.OpenFile(new FileId(path), OpenMode.ReadWrite, splitSize)))
        using (var entry = archive.CreateEntryForWrite(CompressionMethod.ZLIB))
        {
            // The second argument is the offset in the entry, so the first run writes bytes 0 to
            // 2_999_999.
            entry.Write(data.AsSpan(0, 3_000_000), 0);
        }

        // A paused backup goes on in the same entry.
        using (var archive = zip.OpenArchive(files.OpenFile(new FileId(path), OpenMode.ReadWrite, splitSize)))
        using (var entry = archive.OpenEntryForWrite())
        {
            Assert.Equal(3_000_000, entry.SizeInBytes);
            // This writes the remaining 2_000_000 bytes at offset 3_000_000, so the entry ends at
            // 5_000_000 bytes.
            entry.Write(data.AsSpan(3_000_000), 3_000_000);
        }

        using var readArchive = zip.OpenArchive(new FileId(splitSize > 0 ? path + ".001" : path), OpenMode.ReadOnly);
        var read = readArchive.OpenEntryForRead();
        var back = new byte[read.SizeInBytes];
        read.Read(back, 0);
        Assert.Equal(data, back);
    }

    [Theory]
    [InlineData(DigestType.MD5)]
    [InlineData(DigestType.SHA1)]
    [InlineData(DigestType.SHA256)]
    [InlineData(DigestType.SHA512)]
    public void HashManager_ResumedFromSavedState_MatchesSystemCryptography(DigestType type)
    {
        var data = Image(1_000_003);
        var hashes = __Host.Get<IHashManager>();

        var first = hashes.Create(type);
        first.Update(data.AsSpan(0, 400_001));
        var resumed = hashes.Resume(type, first.GetState());
        resumed.Update(data.AsSpan(400_001));

        byte[] expected = type switch
        {
            DigestType.MD5 => MD5.HashData(data),
            DigestType.SHA1 => SHA1.HashData(data),
            DigestType.SHA256 => SHA256.HashData(data),
            _ => SHA512.HashData(data),
        };
        Assert.Equal(Convert.ToHexString(expected), hashes.HashFromState(type, resumed.GetState()));
    }
}
