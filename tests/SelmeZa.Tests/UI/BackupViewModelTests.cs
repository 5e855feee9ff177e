/*
 * Drives the backup view model through a UiHost and checks what reaches the settings handed to the
 * backup process. It also checks how source and target selection react when an emulated source
 * drive is unplugged and plugged in again.
 */
using Avalonia.Headless.XUnit;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls;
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
        // The later 0 does not undo the split. The settings below still carry 2L << 30, which is 2
        // × 1_073_741_824 bytes, so the 2 is what counts.
        backup.TargetPicker.SplitSize = 0;
        // The inclusive range 100 to 599 becomes offset 100 and count 599 − 100 + 1 = 500, with
        // the ranged flag set.
        backup.ApplyOptions(new ImageOptionViewModel { BytesStart = 100, BytesEnd = 599, SelectedHashType = DigestType.SHA256 }, 1000);

        var settings = backup.BuildSettings(source, target);

        Assert.Equal((100L, 500L, true), (settings.RangeSettings.ByteOffset, settings.RangeSettings.BytesCount, settings.RangeSettings.IsDiskRangedChanged));
        Assert.Equal(DigestType.SHA256, settings.HashSettings!.HashType);
        Assert.Equal((true, false, 2L << 30), (settings.BackupTargetFilesSettings.IsZip, settings.BackupTargetFilesSettings.IsZstd, settings.BackupTargetFilesSettings.SplitSize));
        Assert.Equal(target, settings.SourceTargetSettings.TargetId);

        // Zstd output is never split.
        backup.TargetPicker.IsZstd = true;
        // The same target is built again after choosing zstd, and zip is now off and the split
        // size is 0.
        settings = backup.BuildSettings(source, target);
        Assert.Equal((false, true, 0L), (settings.BackupTargetFilesSettings.IsZip, settings.BackupTargetFilesSettings.IsZstd, settings.BackupTargetFilesSettings.SplitSize));
    }

    [AvaloniaTheory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void ASourceDriveThatIsPluggedInAgain_IsDisabledAsTargetOnlyWhileItIsTheSource(bool reselect, bool disabledAsTarget)
    {
        // The emulator switch makes the drive lists come from IEmulatorService, so drives can be
        // removed and added during the test.
        using var host = new UiHost("/EnableEmulators");
        var emulators = host.Get<IEmulatorService>();
        var observer = host.Get<IDeviceObserverService>();
        observer.Init(true, false);
        var selection = host.Get<SourceTargetSelectionViewModel>();
        selection.ShouldReselectReturningDrive = reselect;
        selection.Load();
        // The last source drive is picked, and its DeviceInfo is kept so an identical emulator can
        // be added back later.
        var drive = selection.SourceViewModel.DeviceBoxes.Last().DeviceInfo;
        selection.SourceViewModel.DeviceBoxes.Last().IsSelected = true;

        // Unplugged and plugged in again; each Init polls the drives once more.
        emulators.DeleteEmulator(emulators.GetDisk(drive.ToDeviceId()));
        observer.Init(true, false);
        // The drive is added back with the same model, sector size and size, and the checks below
        // match it by SystemId.
        emulators.AddEmulator(drive.Model, drive.LogicalSectorSize, drive.SizeInBytes);
        observer.Init(true, false);

        // With reselect the returning drive becomes the source again and is disabled in the target
        // list. Without reselect neither happens.
        Assert.Equal(reselect, selection.Source?.DeviceInfo.SystemId == drive.SystemId);
        Assert.Equal(disabledAsTarget, selection.TargetViewModel.DeviceBoxes.Single(it => it.DeviceInfo.SystemId == drive.SystemId).IsDisabled);
    }
}
