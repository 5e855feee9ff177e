using System;

namespace SelmeZa.Common.Interfaces.Devices.Erase;

public interface IEraseDrive : IDisposable
{
    /// <summary>
    /// True once the drive itself has gone.
    /// </summary>
    bool IsGone { get; }
}
