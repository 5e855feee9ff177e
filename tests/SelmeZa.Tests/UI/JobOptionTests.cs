/*
 * Checks option view models and the erase settings factory without running a job. The erase checks
 * compare ranged overwrite settings with whole-drive sanitize settings. The image check makes sure
 * only one hash choice is held. The mode check looks at how the erase mode picker marks modes a
 * drive cannot run and says why.
 */
using Avalonia.Headless.XUnit;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Controls.OverwritePasses;
using SelmeZa.UI.Services;
using SelmeZa.UI.Views.Erase;
using Xunit;

namespace SelmeZa.Tests.UI;

public class JobOptionTests
{
    [AvaloniaFact]
    public void EraseOptions_RangeReachesTheSettings_ButNotForFirmwareModes()
    {
        using var host = new UiHost();
        var factory = host.Get<EraseSettingsFactory>();
        var target = new DeviceId("Model", "Serial", 1000);
        // The inclusive range 100 to 599 is expected to become offset 100 and count 500.
        var options = new EraseOptionViewModel { DriveSizeInBytes = 1000, BytesStart = 100, BytesEnd = 599, IsDiskRangedChanged = true };
        var plan = new ErasePlanSelection { Mode = ErasePlanMode.SinglePass, SinglePassPattern = "AA" };

        // "AA" comes from the plan and "55" is the separate sanitize pattern, so each assertion
        // shows which source a mode used.
        var overwrite = factory.Create(target, EraseMode.Overwrite, plan, "55", options);
        Assert.Equal((100L, 500L, true), (overwrite.RangeSettings.ByteOffset, overwrite.RangeSettings.BytesCount, overwrite.RangeSettings.IsDiskRangedChanged));
        Assert.Equal("AA", Assert.Single(overwrite.Passes!).Pattern);

        // A sanitize overwrite takes its own pattern and always covers the whole drive.
        var sanitize = factory.Create(target, EraseMode.SanitizeOverwrite, plan, "55", options);
        Assert.Equal((0L, 1000L, EraseMode.SanitizeOverwrite), (sanitize.RangeSettings.ByteOffset, sanitize.RangeSettings.BytesCount, sanitize.Mode));
        Assert.Equal("55", Assert.Single(sanitize.Passes!).Pattern);
    }

    [AvaloniaFact]
    public void ImageOptions_HoldOneHashAtMost()
    {
        var options = new CloneOptionViewModel { SelectedHashType = DigestType.SHA1 };
        // Selecting SHA256 clears the SHA1 flag and switches SelectedHashType. Deselecting it
        // leaves None, which is checked on a Clone() copy.
        options.IsSha256Selected = true;

        Assert.Equal((false, DigestType.SHA256), (options.IsSha1Selected, options.SelectedHashType));
        options.IsSha256Selected = false;
        Assert.Equal(DigestType.None, options.Clone().SelectedHashType);
    }

    [AvaloniaFact]
    public void EraseModes_ShowWhyTheFirmwareModesAreUnavailable()
    {
        // A fresh passes view model is used with isRunningInWinPe false.
        var modes = new EraseModeSelectionViewModel(new OverwritePassesViewModel(), isRunningInWinPe: false);
        var availability = new EraseAvailability(new Dictionary<EraseMode, EraseModeSupport>
        {
            [EraseMode.SanitizeBlock] = EraseModeSupport.Unsupported(EraseUnavailableReason.BlockedByBridge),
            [EraseMode.SanitizeCrypto] = EraseModeSupport.Unsupported(EraseUnavailableReason.PermissionRequired),
        });

        // Only SanitizeBlock and SanitizeCrypto have entries. FormatNvm has no entry, and it comes
        // out as not supported.
        modes.ApplyAvailability(DeviceType.Nvme, availability);

        var options = modes.Tabs.SelectMany(tab => tab.Options).ToDictionary(option => option.Mode);
        Assert.Equal([EraseModeFamily.Overwrite, EraseModeFamily.FormatNvm, EraseModeFamily.Sanitize], modes.Tabs.Select(tab => tab.Family));
        // The selection stays on Overwrite because neither of the listed sanitize modes is
        // selectable.
        Assert.Equal(EraseMode.Overwrite, modes.Mode);
        // The bridge reason is shown with the USB text.
        Assert.Equal((false, StringConstants.EraseMode_Unavailable_BlockedByUsb), (options[EraseMode.SanitizeBlock].IsEnabled, options[EraseMode.SanitizeBlock].DisabledReason));
        Assert.Equal((false, StringConstants.EraseMode_Unavailable_NotSupported), (options[EraseMode.FormatNvm].IsEnabled, options[EraseMode.FormatNvm].DisabledReason));
        // Support the drive could not confirm stays on offer, flagged as needing a direct connection.
        Assert.Equal((true, true, false), (options[EraseMode.SanitizeCrypto].IsEnabled, options[EraseMode.SanitizeCrypto].RequiresDirectConnection, options[EraseMode.SanitizeCrypto].IsSelectable));
    }
}
