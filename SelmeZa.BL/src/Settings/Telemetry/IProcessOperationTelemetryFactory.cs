/*
 * Creates telemetry for a process type; BackupProcess requests it with Backup.
 */
using SelmeZa.Common;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Settings.Telemetry;

public interface IProcessOperationTelemetryFactory
{
    ProcessOperationTelemetry Create(ProcessType processType);
}
