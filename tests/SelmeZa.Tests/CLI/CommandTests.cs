/*
 * Runs the command-line host end to end over image files in a temp folder. Each test builds a
 * CliHost with named image files and writes known bytes into them. It then runs one command and
 * checks the exit code, the printed output and the bytes left in the files. Drives get short ids
 * in the order their files are given: in a ("a.img", "b.img") host, the clone test writes a.img as
 * the source e1 and reads b.img as the target e2.
 */
using SelmeZa.Common.Exceptions;
using Xunit;
using ZstdSharp;

namespace SelmeZa.Tests.CLI;

public class CommandTests
{
    /// <summary>
    /// Seed 9 is fixed, so every run writes the same bytes and a failure repeats exactly.
    /// </summary>
    private static byte[] Random(int length)
    {
        var data = new byte[length];
        new Random(9).NextBytes(data);
        return data;
    }

    [Fact]
    public void List_ShowsTheFileDrivesAndTheEmulatorProfiles()
    {
        var host = new CliHost("a.img");

        // /EnableEmulators adds the profile drives beside the file drive, which is why the output
        // lists both the file name and the profile model.
        Assert.Equal(0, host.Run([host.FileEmulators, "/EnableEmulators"], ["list"]));
        Assert.Contains("a.img", host.Output);
        Assert.Contains("CT500MX500SSD1", host.Output);
    }

    [Fact]
    public void Info_WritesTheDriveReportAsJson()
    {
        var host = new CliHost("a.img");
        var output = new StringWriter();
        var previous = Console.Out;
        // The JSON report goes to Console.Out rather than host.Output, so the test captures the
        // console itself. The finally block puts the old writer back so later tests still write to
        // the real console.
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, host.Run("info", "e1", "--json"));
        }
        finally
        {
            Console.SetOut(previous);
        }

        Assert.Contains("\"model\": \"a.img\"", output.ToString());
    }

    [Fact]
    public void Clone_CopiesARangeOfOneDriveOntoAnother()
    {
        var host = new CliHost("a.img", "b.img");
        var source = Random(1024 * 1024);
        File.WriteAllBytes(host.PathOf("a.img"), source);

        // -b 64K and -c 128K select 131072 bytes starting at byte 65536, so the copy ends at 192K
        // (196608).
        Assert.Equal(0, host.Run("clone", "e1", "e2", "-b", "64K", "-c", "128K", "-a", "sha1", "--yes"));

        var target = File.ReadAllBytes(host.PathOf("b.img"));
        Assert.Equal(source.AsSpan(64 * 1024, 128 * 1024).ToArray(), target.AsSpan(64 * 1024, 128 * 1024).ToArray());
        // From 192K on, the target keeps the zeros it started with, showing that only the counted
        // bytes were written.
        Assert.All(target.AsSpan(192 * 1024).ToArray(), b => Assert.Equal(0, b));
        Assert.Contains("Hash", host.Output);
    }

    [Fact]
    public void Clone_RefusesTheSameDriveAndAnUnknownOne()
    {
        var host = new CliHost("a.img");

        // The same drive as source and target gives exit code 1. An unknown id escapes Run as a
        // DeviceNotFoundException instead of becoming an exit code.
        Assert.Equal(1, host.Run("clone", "e1", "e1", "--yes"));
        Assert.Throws<DeviceNotFoundException>(() => host.Run("clone", "e1", "e99", "--yes"));
    }

    [Fact]
    public void Backup_WritesTheDriveToAZstdImage()
    {
        var host = new CliHost("a.img");
        var source = Random(1024 * 1024);
        File.WriteAllBytes(host.PathOf("a.img"), source);

        Assert.Equal(0, host.Run("backup", "e1", host.PathOf("out.zst"), "--yes"));

        using var decompressor = new Decompressor();
        // The output must decompress to exactly the source bytes, so the whole drive went into the
        // image.
        Assert.Equal(source, decompressor.Unwrap(File.ReadAllBytes(host.PathOf("out.zst"))).ToArray());
    }

    [Fact]
    public void Restore_WritesARawImageOntoADrive()
    {
        var host = new CliHost("b.img");
        var image = Random(1024 * 1024);
        File.WriteAllBytes(host.PathOf("image.raw"), image);

        Assert.Equal(0, host.Run("restore", host.PathOf("image.raw"), "e1", "--yes"));

        Assert.Equal(image, File.ReadAllBytes(host.PathOf("b.img")));
    }

    [Fact]
    public void Erase_WritesTheNumberedPassesAndVerifiesTheLast()
    {
        var host = new CliHost("b.img");
        File.WriteAllBytes(host.PathOf("b.img"), Random(1024 * 1024));

        // -p1 00 and --pattern2=9A7B are two numbered passes with hex patterns of one and two
        // bytes. After both passes, every 2-byte pair of the 1 MiB file is 9A 7B, so the last
        // pass's pattern repeats over the whole drive.
        Assert.Equal(0, host.Run("erase", "e1", "-p1", "00", "--pattern2=9A7B", "--verify", "--yes"));

        var erased = File.ReadAllBytes(host.PathOf("b.img"));
        Assert.All(erased.Chunk(2).ToArray(), pair => Assert.Equal(new byte[] { 0x9A, 0x7B }, pair));
    }
}
