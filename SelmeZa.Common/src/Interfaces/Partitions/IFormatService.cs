/*
 * Formats the drive at a device path with a file system type and a name.
 */
using System.Threading.Tasks;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Partitions;

public interface IFormatService
{
    Task FormatDrive(string devicePath, FileSystemType fileSystemType, string name);
}
