/*
 * Tells whether the disk with a given device number holds removable media.
 */
namespace SelmeZa.Common.Interfaces.Devices;

public interface IRemovableMediaService
{
    bool IsRemovableMedia(int deviceNumber);
}
