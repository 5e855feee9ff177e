/*
 * Formats a data source by handing its device path to the diskpart-based service. Only Disk
 * instances are acted on; any other data source falls through the switch and the call completes
 * without doing anything. A disk that was not mounted is mounted for the operation and unmounted
 * afterward, whether formatting succeeds or throws.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Services.Devices;
using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.Partitions;

internal class WinDataSourceFormatProvider(
    ILogger<WinDataSourceFormatProvider> logger,
    DiskPartFormatService diskFormatService) : IDataSourceFormatProvider
{
    private readonly DiskPartFormatService __DiskFormatService = diskFormatService;
    private readonly ILogger<WinDataSourceFormatProvider> __Logger = logger;

    public async Task Format(IDataSource<NameId> dataSource, FileSystemType fileSystemType, string name)
    {
        switch (dataSource)
        {
            case Disk disk:
                await FormatDisk(disk, fileSystemType, name);
                break;
        }
    }

    private async Task FormatDisk(Disk disk, FileSystemType fileSystemType, string name)
    {
        // The mount state is captured before anything changes, so only a disk mounted here is
        // unmounted in finally; an already mounted disk stays mounted.
        var wasMounted = disk.IsMount;
        if (!wasMounted)
            disk.Mount();

        try
        {
            await __DiskFormatService.FormatDrive(disk.FilePath, fileSystemType, name);
        }
        catch (Exception ex)
        {
            __Logger.LogError(ex, "Error formatting disk {DiskId} with filesystem {FileSystemType}", disk.NameId,
                fileSystemType);
            // The error is logged with the disk and file system and rethrown unchanged, so the
            // caller still gets the original exception after finally unmounts the disk.
            throw;
        }
        finally
        {
            if (!wasMounted)
                disk.UnMount();
        }
    }
}
