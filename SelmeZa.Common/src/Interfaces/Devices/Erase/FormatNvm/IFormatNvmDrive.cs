using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices.Erase.FormatNvm;

public interface IFormatNvmDrive : IEraseDrive
{
    /// <summary>
    /// Progress may not be available; check IsProgressKnown before GetProgressPercent.
    /// </summary>
    FormatNvmResult Format(FormatNvmMode mode);
    bool IsProgressKnown { get; }
    /// <summary>
    /// Null when no percentage can be read.
    /// </summary>
    int? GetProgressPercent();

    /// <summary>
    /// Controller description read over this same NVMe path.
    /// </summary>
    Domain.Entities.Details.NvmeControllerInfo Identify();
}
