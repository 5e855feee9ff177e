/*
 * Exposes mount state with calls to mount and unmount.
 */
namespace SelmeZa.Common.Interfaces.Devices;

public interface IMountable
{
    bool IsMount { get; }
    void UnMount();
    void Mount();
}
