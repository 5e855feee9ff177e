/*
 * Reports whether the disk with a given device number is online, as a nullable bool.
 */
namespace SelmeZa.Common.Interfaces.Devices;

public interface IDiskOnlineStateService
{
    bool? IsOnline(int deviceNumber);
}
