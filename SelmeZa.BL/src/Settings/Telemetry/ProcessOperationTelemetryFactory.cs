/*
 * Gives each process run its own ProcessOperationTelemetry over the shared telemetry service, so
 * drive models set by SetDrives never leak between runs.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Settings.Telemetry;

public class ProcessOperationTelemetryFactory : IProcessOperationTelemetryFactory
{
    private readonly ITelemetryService __TelemetryService;

    public ProcessOperationTelemetryFactory(ITelemetryService telemetryService)
    {
        __TelemetryService = telemetryService;
    }

    public ProcessOperationTelemetry Create(ProcessType processType)
    {
        return new ProcessOperationTelemetry(__TelemetryService, processType);
    }
}
