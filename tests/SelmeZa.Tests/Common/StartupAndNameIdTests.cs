/*
 * Checks how startup switches become StartupArguments values, how device and file name ids survive
 * a trip through their text form, and how byte sizes are parsed and named.
 */
using System.Globalization;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Startup;
using SelmeZa.Common.Exceptions;
using Xunit;

namespace SelmeZa.Tests.Common;

public class StartupAndNameIdTests
{
    /// <summary>
    /// A fresh argument object per call keeps one case's switches from leaking into the next.
    /// </summary>
    private static StartupArguments Parse(params string[] args)
    {
        var startup = new StartupArguments(new CommandLineArgumentParser());
        startup.ParseArguments(args);
        return startup;
    }

    [Fact]
    public void StartupArguments_ReadFlagsListsAndValues()
    {
        var emulators = Parse("/EnableEmulators");
        Assert.True(emulators.EnableEmulators);
        // With no /NumericMultiplier switch the multiplier is expected to be 1048576, that is 1024
        // × 1024.
        Assert.Equal(1048576L, emulators.NumericMultiplier);

        var files = Parse("/FileEmulators:a.img,b.img", "/DataFolder:C:\\data", "/UpdateFetcherInterval:30", "/NumericMultiplier:k");
        // EnableEmulators is expected to turn on from /FileEmulators alone, the interval 30 to
        // read back as 30000, and the suffix k to give 1024.
        Assert.True(files.EnableEmulators);
        Assert.Equal(new[] { "a.img", "b.img" }, files.FileEmulators);
        Assert.Equal("C:\\data", files.DataFolder);
        Assert.Equal(30000, files.UpdateFetcherInterval);
        Assert.Equal(1024L, files.NumericMultiplier);

        var none = Parse("/UpdateFetcherInterval:-5");
        Assert.False(none.EnableEmulators);
        // A negative interval is expected to end up as 0.
        Assert.Equal(0, none.UpdateFetcherInterval);
    }

    [Fact]
    public void NameIds_RoundTripThroughTheirText()
    {
        var device = new DeviceId("Model X", "SN1", 4096);
        var parsed = Assert.IsType<DeviceId>(device.Representation.ParseNameId());
        Assert.Equal(("Model X", "SN1", 4096L), (parsed.Model, parsed.Serial, parsed.Size));
        Assert.Equal(device, parsed);

        var file = new FileId(@"D:\backup\disk.raw");
        NameId asNameId = file;
        Assert.Equal(@"D:\backup\disk.raw", Assert.IsType<FileId>(file.Representation.ParseNameId()).Path);
        // FromNameId hands back the very same FileId instance, and asking for the wrong id type
        // throws InvalidCastException.
        Assert.Same(file, asNameId.FromNameId<FileId>());
        Assert.Throws<InvalidCastException>(() => asNameId.FromNameId<DeviceId>());
        Assert.Equal("Model X", device.Representation.GetTargetNameByNameId());
    }

    [Fact]
    public void SizeHelper_ParsesDecimalAndBinarySuffixes()
    {
        // Invariant culture makes the dot in "1.5KB" the decimal separator; KB is expected as
        // decimal (1.5 × 1000 = 1500) but M as binary (2 × 1048576).
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(1500, "1.5KB".GetByteSize());
        Assert.Equal(2097152, "2M".GetByteSize());
        Assert.Equal(512, "512B".GetByteSize());
        Assert.Equal(0, "".GetByteSize());
        Assert.Throws<ParseBytesException>(() => "12X".GetByteSize());
        Assert.Equal("KB", 999_999L.GetByteSuffix());
        Assert.Equal("TB", 1_000_000_000_000L.GetByteSuffix());
        Assert.Equal("1.5 GB", SizeHelper.BytesToString(1_500_000_000, SizeUnit.GB, new Precision { GB = 1 }));
    }
}
