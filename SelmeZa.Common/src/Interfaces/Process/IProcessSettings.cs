/*
 * Process settings with range settings, reporting available metrics and whether resuming is
 * possible.
 */
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface IProcessSettings : IWithRangeSettings
{
    ProcessMetrics GetAvailableMetrics();
    bool CanResume();
}
