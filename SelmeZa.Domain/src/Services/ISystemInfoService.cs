/*
 * Contract for asynchronously returning a SystemInfo value and a RuntimeMetrics value.
 */
using SelmeZa.Domain.Models;

namespace SelmeZa.Domain.Services;

public interface ISystemInfoService
{
    Task<SystemInfo> GetSystemInfoAsync();

    Task<RuntimeMetrics> GetRuntimeMetricsAsync();
}
