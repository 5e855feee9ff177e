using Avalonia.Headless.XUnit;
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.Modal.ViewModels;
using SelmeZa.UI.Views.Backup;
using Xunit;

namespace SelmeZa.Tests.UI;

public class BackupViewModelTests
{
    [AvaloniaFact]
    public void BackupChoices_BecomeTheSettingsTheBackupProcessReceives()
    {
        using var host = new UiHost();
        var backup = host.Get<BackupViewModel>();
        var source = new DeviceId("Model", "Serial", 1000);
        var target = new FileId(Path.Combine(host.Folder, "image.zip.001"));

        backup.TargetPicker.IsZip = true;
        backup.TargetPicker.IsSplit = true;
        backup.TargetPicker.SplitSize = 2;
        backup.TargetPicker.SplitSize = 0;
        backup.ApplyOptions(new ImageOptionViewModel { BytesStart = 100, BytesEnd = 599, SelectedHashType = DigestType.SHA256 }, 1000);

        var settings = backup.BuildSettings(source, target);

        Assert.Equal((100L, 500L, true), (settings.RangeSettings.ByteOffset, settings.RangeSettings.BytesCount, settings.RangeSettings.IsDiskRangedChanged));
        Assert.Equal(DigestType.SHA256, settings.HashSettings!.HashType);
        Assert.Equal((true, false, 2L << 30), (settings.BackupTargetFilesSettings.IsZip, settings.BackupTargetFilesSettings.IsZstd, settings.BackupTargetFilesSettings.SplitSize));
        Assert.Equal(target, settings.SourceTargetSettings.TargetId);

        // Zstd output is never split.
        backup.TargetPicker.IsZstd = true;
        settings = backup.BuildSettings(source, target);
        Assert.Equal((false, true, 0L), (settings.BackupTargetFilesSettings.IsZip, settings.BackupTargetFilesSettings.IsZstd, settings.BackupTargetFilesSettings.SplitSize));
    }
}
