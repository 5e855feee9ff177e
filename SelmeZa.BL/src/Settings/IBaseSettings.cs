using SelmeZa.Common;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Settings;

/// <summary>
/// Settings of a job: its range, metrics, resumability, source/target and shutdown after success.
/// </summary>
public interface IBaseSettings : IProcessSettings, IWithSourceTargetSettings, IWithShutdownOnSuccess
{
}
