/*
 * Writes sample data through the file service as a zstd image and as a raw image split into parts,
 * and reads a ready-made zip split set. Each test checks the reported size and the bytes read back
 * at offsets chosen to cross block or part boundaries.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;
using Xunit;

namespace SelmeZa.Tests.Infrastructure;

public class ImageFileTests
{
    private const int MiB = 1024 * 1024;

    private static byte[] SampleData(int length)
    {
        // Half random, half zeros: compressible, yet every block differs from its neighbours.
        var data = new byte[length];
        // Only the first half gets random bytes. The rest keeps the zeros of the new array.
        new Random(7).NextBytes(data.AsSpan(0, length / 2));
        return data;
    }

    private static void WriteInBlocks(SelmeZa.Common.Interfaces.DataSource.IFile file, byte[] data)
    {
        // Writes in 1 MiB steps, and each Write must report the full count. For 3 MiB + 4096 the
        // fourth and last write is 4096 bytes.
        for (int offset = 0; offset < data.Length; offset += MiB)
            Assert.Equal(Math.Min(MiB, data.Length - offset), file.Write(data.AsSpan(offset, Math.Min(MiB, data.Length - offset)), offset));
    }

    [Fact]
    public void ZstdImage_IsWrittenCompressedAndReadBackAtAnyOffset()
    {
        using var host = new InfrastructureHost();
        var files = host.Get<IFilesService>();
        var zstd = host.Get<IZstdFileOpener>();
        var path = host.PathOf("disk.zst");
        var data = SampleData(3 * MiB + 4096);

        using (var image = zstd.Open(files.OpenFile(new FileId(path), OpenMode.ReadWrite)))
            WriteInBlocks(image, data);
        // The zero half makes the compressed file smaller than the data written.
        Assert.True(new FileInfo(path).Length < data.Length);

        using var read = zstd.Open(files.OpenFile(new FileId(path), OpenMode.ReadOnly));
        // SizeInBytes reports the uncompressed length, not the file length.
        Assert.Equal(data.Length, read.SizeInBytes);
        var buffer = new byte[8192];
        // A later block first, then an earlier one, which makes the decoder start over.
        foreach (var offset in new long[] { 2 * MiB + 512, 4096, 3 * MiB - 4096 })
        {
            Assert.Equal(buffer.Length, read.Read(buffer, offset));
            Assert.True(data.AsSpan((int)offset, buffer.Length).SequenceEqual(buffer));
        }
    }

    [Fact]
    public void SplitImage_IsWrittenInPartsAndReadAcrossThem()
    {
        using var host = new InfrastructureHost();
        var files = host.Get<IFilesService>();
        var path = host.PathOf("disk.img");
        var data = SampleData(2 * MiB + 8192);

        using (var split = files.OpenFile(new FileId(path), OpenMode.ReadWrite, splitSize: MiB))
            WriteInBlocks(split, data);
        // With a 1 MiB split size, 2 MiB + 8192 bytes give two full parts and an 8192-byte third
        // part. Order() is needed because GetFiles returns names in no fixed order.
        Assert.Equal(new[] { "disk.img.001", "disk.img.002", "disk.img.003" },
                     Directory.GetFiles(host.Folder, "disk.img.*").Select(Path.GetFileName).Order());

        // Opening the first part by its .001 name reads the whole set as one file.
        using var read = files.OpenFile(new FileId(path + ".001"), OpenMode.ReadOnly);
        Assert.Equal(data.Length, read.SizeInBytes);
        var buffer = new byte[MiB + 8192];
        // Starts in the first part, runs through the second and ends in the third.
        Assert.Equal(buffer.Length, read.Read(buffer, MiB - 4096));
        Assert.True(data.AsSpan(MiB - 4096, buffer.Length).SequenceEqual(buffer));
    }

    [Fact]
    public void ZipSplitSet_OfOnePartAndFinalZip_IsReadAcrossThem()
    {
        using var host = new InfrastructureHost();
        var files = host.Get<IFilesService>();
        var data = SampleData(MiB + 4096);
        // The parts hold raw bytes, not zip structures, and the read below must see .z01 followed
        // by .zip as one stream.
        File.WriteAllBytes(host.PathOf("disk.z01"), data[..MiB]);
        File.WriteAllBytes(host.PathOf("disk.zip"), data[MiB..]);

        using var read = files.OpenFile(new FileId(host.PathOf("disk.zip")), OpenMode.ReadOnly);
        Assert.Equal(data.Length, read.SizeInBytes);
        var buffer = new byte[8192];
        // 4096 bytes come from the end of .z01 and 4096 from the start of .zip.
        Assert.Equal(buffer.Length, read.Read(buffer, MiB - 4096));
        Assert.True(data.AsSpan(MiB - 4096, buffer.Length).SequenceEqual(buffer));
    }
}
