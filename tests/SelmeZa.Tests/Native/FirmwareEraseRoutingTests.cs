/*
 * Opens the sanitize, secure erase and format-NVM services for a made-up drive, on a machine where
 * no disk enumerates. Each one must refuse without sending anything: sanitize fails with unknown
 * progress, secure erase reports NotStarted and the NVM format reports NotSent.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Tests.Infrastructure;
using Xunit;

namespace SelmeZa.Tests.Native;

/// <summary>
/// The drive layer as AddInfrastructure joins it, on a machine where no disk can be enumerated:
/// the list is empty, and a firmware erase of a drive with no known route sends nothing.
/// </summary>
public class FirmwareEraseRoutingTests
{
    /// <summary>
    /// A SATA drive described only in memory, with a path, number and ids that match no enumerated
    /// disk.
    /// </summary>
    private static DeviceInfo UnknownDrive() => new()
    {
        DevicePath = @"\\?\scsi#disk&ven_none#0#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}",
        DeviceNumber = 7,
        CliShortId = "d1",
        FriendlyName = "Nowhere Drive",
        SystemId = @"SCSI\DISK&VEN_NONE\0",
        Model = "Nowhere Drive",
        Serial = "NONE0001",
        IsBoot = false,
        LockState = LockState.Unlocked,
        SizeInBytes = 1L << 30,
        BusType = StorageBusType.Sata,
        Partitions = [],
    };

    [Fact]
    public void WithoutDisksOrRoutes_NothingIsListedOrSent()
    {
        using var host = new InfrastructureHost();

        // Both the full and the quick device lists come back empty, the quick one when given no
        // known devices.
        Assert.Empty(host.Get<ISetupApiService>().GetAllDeviceList());
        Assert.Empty(host.Get<ISetupApiService>().QuickGetDeviceList([]));

        var drive = UnknownDrive();
        using (var sanitize = host.Get<ISanitizeService>().Open(drive))
        {
            Assert.False(sanitize.IsProgressKnown);
            // With no route to the drive, a block-erase sanitize with a null second argument
            // returns Failed.
            Assert.Equal(SanitizeResult.Failed, sanitize.StartSanitize(SanitizeAction.BlockErase, null));
        }

        using (var secureErase = host.Get<ISecureEraseService>().Open(drive))
        {
            Assert.Equal(SecureEraseResult.NotStarted, secureErase.Erase(SecureEraseMode.Normal));
        }

        using (var format = host.Get<IFormatNvmService>().Open(drive))
        {
            Assert.Equal(FormatNvmResult.NotSent, format.Format(FormatNvmMode.UserDataErase));
        }
    }
}
