using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using Xunit;

namespace SelmeZa.Tests.Infrastructure;

public class EmulatorTests
{
    [Fact]
    public void Emulators_FollowTheRealDrivesAndAFileDriveKeepsWhatIsWritten()
    {
        var folder = Directory.CreateTempSubdirectory("selmeza-infra-").FullName;
        var image = Path.Combine(folder, "a.img");
        File.WriteAllBytes(image, new byte[1024 * 1024]);
        using var host = new InfrastructureHost(folder, "/EnableEmulators", $"/FileEmulators:{image}");
        var devices = host.Get<IDeviceService>();

        // Registering again, as every start of the device observer does, adds nothing.
        host.Get<IEmulatorService>().RegisterEmulators();
        host.Get<IEmulatorService>().RegisterEmulators();
        // This machine has no real drives to list, so only the emulators are there.
        var listed = devices.GetDevices(GetDevicesRequest.QuickRequest).ToList();
        Assert.Equal(13, listed.Count);
        // The image files come first: /FileEmulators:a.img makes a.img "e1".
        Assert.Equal(("e1", "a.img", 1024L * 1024), (listed[0].CliShortId, listed[0].Model, listed[0].SizeInBytes));

        var pattern = Enumerable.Range(0, 4096).Select(it => (byte)it).ToArray();
        using (var disk = devices.GetDisk(devices.GetDeviceIdFromId("e1"), OpenMode.ReadWrite))
            Assert.Equal(pattern.Length, disk.Write(pattern, 8192));
        Assert.Equal(pattern, File.ReadAllBytes(image).AsSpan(8192, pattern.Length).ToArray());

        // A profile drive of the memory kind keeps its data too, for as long as the program runs.
        var memory = listed.First(it => it.Model == "CT500MX500SSD1");
        using (var disk = devices.GetDisk(devices.GetDeviceIdFromId(memory.CliShortId), OpenMode.ReadWrite))
            disk.Write(pattern, 0);
        var read = new byte[pattern.Length];
        using (var disk = devices.GetDisk(devices.GetDeviceIdFromId(memory.CliShortId), OpenMode.ReadOnly))
            disk.Read(read, 0);
        Assert.Equal(pattern, read);
    }
}
