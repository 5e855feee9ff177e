/*
 * Checks the CLI's argument rules: ArgumentsExpander rewrites numbered erase pass options into
 * --pass_pattern, ErasePassPlanParser turns those into an ordered pass plan, and the erase, backup
 * and restore validators accept or refuse combinations of settings. Each case is a single settings
 * object checked only for IsValid.
 */
using SelmeZa.CLI.Interaction;
using SelmeZa.CLI.Interaction.InputValidators;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Services;
using Xunit;

namespace SelmeZa.Tests.CLI;

public class ArgumentRuleTests
{
    [Fact]
    public void Expand_TurnsEveryNumberedPassFormOfEraseIntoPassPattern()
    {
        // "-p1 00", "--pattern2=FF" and "-p3:9A7B" all become "N:pattern"; "-p4" followed by an
        // option becomes "4:" without consuming it, and a bare "-p AA" is left as it is.
        Assert.Equal(
            ["erase", "d3", "--pass_pattern", "1:00", "--pass_pattern", "2:FF", "--pass_pattern", "3:9A7B", "--pass_pattern", "4:", "--verify", "-p", "AA"],
            ArgumentsExpander.Expand(["erase", "d3", "-p1", "00", "--pattern2=FF", "-p3:9A7B", "-p4", "--verify", "-p", "AA"]));
        // Only the erase command is rewritten; the same tokens after backup pass through
        // unchanged.
        Assert.Equal(["backup", "-p1", "00"], ArgumentsExpander.Expand(["backup", "-p1", "00"]));
    }

    [Fact]
    public void PassPlan_OrdersThePassesAndAppendsVerify()
    {
        // The passes are given out of order, with verify requested.
        var plan = ErasePassPlanParser.Parse(new EraseCommandSettings { NumberedPassPatterns = ["2:FF", "1:00"], IsVerify = true });

        Assert.Equal(ErasePlanMode.MultiPass, plan.Mode);
        // Numbered passes are sorted by number, and the appended verify pass has no pattern.
        Assert.Equal(["00", "FF", null], plan.Passes.Select(p => p.Pattern));
        Assert.Equal(ErasePassKind.Verify, plan.Passes[^1].Kind);
        // With no passes at all the plan is a single "00" pass.
        Assert.Equal("00", ErasePassPlanParser.Parse(new EraseCommandSettings()).Passes.Single().Pattern);
        // Numbered passes and a plain Pattern together are refused.
        Assert.False(ErasePassPlanParser.Parse(new EraseCommandSettings { NumberedPassPatterns = ["1:00"], Pattern = "FF" }).IsValid);
    }

    [Theory]
    [InlineData("1:00", "3:FF")]
    [InlineData("1:00", "1:FF")]
    [InlineData("36:00")]
    [InlineData("1:ABC")]
    [InlineData("1:ZZ")]
    [InlineData("1:")]
    public void PassPlan_RefusesGapsDuplicatesAndBadPatterns(params string[] passes)
    {
        // Refused in turn: a gap (1 then 3), a duplicate number, pass 36, an odd-length pattern,
        // non-hex digits and an empty pattern.
        Assert.False(ErasePassPlanParser.Parse(new EraseCommandSettings { NumberedPassPatterns = passes }).IsValid);
    }

    /// <summary>
    /// The sanitize_overwrite mode takes a 4-byte pattern but not a 5-byte one. The verify flag
    /// alone, a file system together with a byte count, fat32, a pattern with sanitize_crypto, a
    /// target given twice and empty settings are all refused.
    /// </summary>
    public static TheoryData<EraseCommandSettings, bool> EraseCases => new()
    {
        { new EraseCommandSettings { TargetArgument = "d3", Pattern = "FF" }, true },
        { new EraseCommandSettings { TargetArgument = "d3", EraseMode = "sanitize_overwrite", Pattern = "A1B2C3D4" }, true },
        { new EraseCommandSettings { TargetArgument = "d3", Pattern = "XY" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", Pattern = "FFF" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", EraseMode = "shred" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", IsVerify = true }, false },
        { new EraseCommandSettings { TargetArgument = "d3", FileSystemAfterErase = "ntfs", ByteCount = "1G" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", FileSystemAfterErase = "fat32" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", EraseMode = "sanitize_crypto", Pattern = "FF" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", EraseMode = "sanitize_overwrite", Pattern = "A1B2C3D4E5" }, false },
        { new EraseCommandSettings { TargetArgument = "d3", TargetOption = "d4" }, false },
        { new EraseCommandSettings(), false },
    };

    [Theory]
    [MemberData(nameof(EraseCases))]
    public void EraseValidator_ChecksPatternsModesAndOptionsThatGoTogether(EraseCommandSettings settings, bool valid)
    {
        Assert.Equal(valid, new EraseCommandValidator().Validate(settings).IsValid);
    }

    /// <summary>
    /// A zip with a 2G split and sha512 is the only valid case. Refused are zip with zstd, a split
    /// with zstd, a raw file with a 500M split, mixed slashes, a digit drive letter, an unknown
    /// hash, a zero byte count and a source given twice.
    /// </summary>
    public static TheoryData<BackupCommandSettings, bool> BackupCases => new()
    {
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\f\b.zip", IsZip = true, SplitSize = "2G", HashType = "sha512" }, true },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\f\b.zip", IsZip = true, IsZstd = true }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\f\b.zst", IsZstd = true, SplitSize = "2G" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\f\b.raw", SplitSize = "500M" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\f/b.raw" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"1:\b.raw" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\b.raw", HashType = "crc" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", TargetArgument = @"E:\b.raw", ByteCount = "0" }, false },
        { new BackupCommandSettings { SourceArgument = "d1", SourceOption = "d2", TargetArgument = @"E:\b.raw" }, false },
    };

    [Theory]
    [MemberData(nameof(BackupCases))]
    public void BackupValidator_ChecksTargetPathSplitHashAndCompression(BackupCommandSettings settings, bool valid)
    {
        // The first constructor argument is null here, and these cases still validate without it.
        Assert.Equal(valid, new BackupCommandValidator(null, new FileInfoService()).Validate(settings).IsValid);
    }

    [Fact]
    public void RestoreValidator_RefusesIsoImagesAndMixedCompression()
    {
        var validator = new RestoreCommandValidator(new FileInfoService());

        Assert.True(validator.Validate(new RestoreCommandSettings { SourceArgument = @"E:\b.zip", TargetArgument = "d3" }).IsValid);
        // An ISO image is refused even when the extension is written in capitals.
        Assert.False(validator.Validate(new RestoreCommandSettings { SourceArgument = @"E:\disc.ISO", TargetArgument = "d3" }).IsValid);
        Assert.False(validator.Validate(new RestoreCommandSettings { SourceArgument = @"E:\b.zip", TargetArgument = "d3", IsZstd = true }).IsValid);
    }
}
