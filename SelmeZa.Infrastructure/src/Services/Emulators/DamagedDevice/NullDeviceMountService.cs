using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Services.Emulators.DamagedDevice;

/// <summary>
/// A mount service that does nothing, for an emulated disk with no volume behind it.
/// </summary>
internal sealed class NullDeviceMountService : IDeviceMountService
{
    /// <summary>
    /// The emulated disk has no volume, so mount and unmount have nothing to act on.
    /// </summary>
    public void Mount(nint handle)
    {
    }

    public void UnMount(nint handle, string path)
    {
    }

    public bool IsMount(nint handle) => false;

    public void SetOnline(string devicePath, bool online)
    {
    }
}
