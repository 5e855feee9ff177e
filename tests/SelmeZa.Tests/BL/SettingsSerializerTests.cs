/*
 * Checks that every process settings type survives a round trip through ISettingsSerializer, using
 * the builder and serializer that AddBL registers. Each case shares one builder setup with a fixed
 * range, SHA256 hashing and target mounting. Each case differs only in its source and target kinds
 * and its extra options.
 */
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL;
using SelmeZa.BL.Settings;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using Xunit;

namespace SelmeZa.Tests.BL;

public class SettingsSerializerTests
{
    /// <summary>
    /// 1 &lt;&lt; 20 = 1048576 bytes for the source drive; the clone target uses 1 &lt;&lt; 21.
    /// </summary>
    private static readonly DeviceId Drive = new("Model A", "SN1", 1 << 20);
    private static readonly FileId Image = new("/tmp/image.zst");

    private static ProcessSettingsBuilder Builder(IServiceProvider provider, NameId source, NameId target)
        => provider.GetRequiredService<ProcessSettingsBuilder>()
            .WithRangeSettings(512, 4096)
            .WithSourceTarget(source, target)
            .WithHashSettings(DigestType.SHA256)
            .WithMountTargetSettings(true);

    [Fact]
    public void EachSettingsType_SurvivesSettingsSerializer()
    {
        // The builder and the serializer come from the same container, as they would in the
        // program.
        using var provider = new ServiceCollection().AddLogging().AddBL().BuildServiceProvider();
        var serializer = provider.GetRequiredService<ISettingsSerializer>();

        AssertRoundTrip(serializer, ProcessType.Clone, Builder(provider, Drive, new DeviceId("Model B", "SN2", 1 << 21)).BuildCloneSettings());
        AssertRoundTrip(serializer, ProcessType.Backup, Builder(provider, Drive, Image).WithBackupTargetFilesSettings(CompressionMethod.ZSTD, 0).BuildBackupSettings());
        // forceIsZstd is set because the image path is just a name; the builder is told the image
        // is zstd-compressed rather than detecting it.
        AssertRoundTrip(serializer, ProcessType.Restore, Builder(provider, Image, Drive).BuildRestoreSettings(forceIsZstd: true));
        AssertRoundTrip(serializer, ProcessType.Erase, Builder(provider, Drive, Drive).WithEraseMode(EraseMode.Overwrite)
            .BuildEraseSettings([ErasePass.Hex("AA"), ErasePass.Verify()], FileSystemType.NTFS));
    }

    private static void AssertRoundTrip<T>(ISettingsSerializer serializer, ProcessType type, T settings) where T : BaseSettings
    {
        var json = serializer.Serialize(settings);

        // DeserializeFor picks the type from the process type, and IsType requires exactly T, not
        // a base type.
        var read = Assert.IsType<T>(serializer.DeserializeFor(type, json));

        // Serializing again must give the same JSON, so no field is lost or reset to a default on
        // the way back.
        Assert.Equal(json, serializer.Serialize(read));
        Assert.Equal(settings.SourceTargetSettings.TargetId.Representation, read.SourceTargetSettings.TargetId.Representation);
        // GetRangeSettings reads the range from the JSON text; it must equal the range given to
        // the builder.
        Assert.Equal(settings.RangeSettings, serializer.GetRangeSettings(json));
    }
}
