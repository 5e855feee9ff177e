/*
 * Sends telemetry events for a single process run, each named from the process type and an action,
 * such as "Clone_Paused". SetDrives should run before the first event. Until it does, every event
 * carries Model "Unknown" and no Target_Model. Fire stamps the model keys onto every event, and
 * SaveTelemetryEvent turns a progress model into properties, adding most of them only when their
 * flag is set or their value is non-zero.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Models;
using SelmeZa.Common.Models.Telemetry;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Settings.Telemetry;

public class ProcessOperationTelemetry
{
    private const string PROCESS_PAUSED = "Paused";
    private const string PROCESS_STOPPED = "Stopped";
    private const string PROCESS_RESUMED = "Resume";
    private const string PROCESS_COMPLETED = "Completed";
    private const string PROCESS_FAILED = "Failed";
    private const string VERIFICATION_FAILED = "Verification_Failed";

    private const string MODEL = "Model";
    private const string TARGET_MODEL = "Target_Model";
    private const string UNKNOWN_MODEL = "Unknown";

    private readonly ITelemetryService __TelemetryService;
    private readonly ProcessType __ProcessType;

    /// <summary>
    /// Holds the sentinel until SetDrives replaces it.
    /// </summary>
    private string __Model = UNKNOWN_MODEL;
    private string? __TargetModel;

    public ProcessOperationTelemetry(ITelemetryService telemetryService, ProcessType processType)
    {
        __TelemetryService = telemetryService;
        __ProcessType = processType;
    }

    public void SetDrives(IDataSource<NameId> source, IDataSource<NameId> target)
    {
        var sourceModel = GetModel(source);
        var targetModel = GetModel(target);

        // If only the source is a device with model "A", then Model is "A" and TargetModel is
        // null. If only the target has model "B", then Model is "B" and TargetModel is null. If
        // both are devices, the source model goes in Model and the target model in TargetModel.
        __Model = sourceModel ?? targetModel ?? UNKNOWN_MODEL;
        __TargetModel = sourceModel is not null ? targetModel : null;
    }

    private static string? GetModel(IDataSource<NameId> dataSource)
    {
        // Data sources that are not IDevice yield null, so they drop out of the fallback chain.
        if (dataSource is not IDevice device)
        {
            return null;
        }

        // An empty value falls back to the "Unknown" sentinel.
        return device.Model.IsEmpty() ? UNKNOWN_MODEL : device.Model.Trim();
    }

    private void Fire(TelemetryEvent telemetryEvent)
    {
        // The indexer overwrites any "Model" key already in the payload or context.
        telemetryEvent.Properties[MODEL] = __Model;

        // Only when both drives resolved a model — a target-only feature process keeps its
        // single "Model" and its existing dashboards untouched.
        if (__TargetModel is not null)
        {
            telemetryEvent.Properties[TARGET_MODEL] = __TargetModel;
        }

        __TelemetryService.FireEvent(telemetryEvent);
    }

    public void OnStarted(Dictionary<string, string> payload)
    {
        Fire(new TelemetryEvent($"{__ProcessType.ToString()}_Started", payload));
    }

    public void OnPause(FeatureProgressTelemetryModel telemetryModel)
    {
        SaveTelemetryEvent(telemetryModel, PROCESS_PAUSED);
    }

    public void OnStopped(FeatureProgressTelemetryModel telemetryModel)
    {
        SaveTelemetryEvent(telemetryModel, PROCESS_STOPPED);
    }

    public void OnResume(FeatureProgressTelemetryModel telemetryModel)
    {
        SaveTelemetryEvent(telemetryModel, PROCESS_RESUMED);
    }

    public void OnCompleted(FeatureProgressTelemetryModel telemetryModel)
    {
        SaveTelemetryEvent(telemetryModel, PROCESS_COMPLETED);
    }

    public void OnFailed(FeatureProgressTelemetryModel telemetryModel, string error)
    {
        SaveTelemetryEvent(telemetryModel, PROCESS_FAILED, telemetry => { telemetry.WithProperty("Error", error); });
    }

    public void OnSetupFailed(string error)
    {
        var telemetryEvent = new TelemetryEvent($"{__ProcessType.ToString()}_SetupFailed");
        // A long error message is split into pieces of at most 255 characters under keys derived
        // from "error_message", instead of being sent as one property.
        telemetryEvent.Properties.AddRange(error.DivideStringIntoChunks("error_message", 255));
        Fire(telemetryEvent);
    }

    /// <summary>
    /// When telemetryModel is null, the event carries only the model keys, and addProperties is
    /// never invoked.
    /// </summary>
    private void SaveTelemetryEvent(FeatureProgressTelemetryModel? telemetryModel, string actionName,
        Action<TelemetryEvent>? addProperties = null)
    {
        var evn = new TelemetryEvent($"{__ProcessType.ToString()}_{actionName}");
        if (telemetryModel != null)
        {
            // The Metrics flags decide whether bytes and speed appear. Time is always sent
            // whenever a model is present.
            if (telemetryModel.Metrics.HasFlag(ProcessMetrics.ProcessedBytes))
            {
                // Erase reports erased bytes; clone, restore and backup report copied bytes.
                var bytesProperty = __ProcessType == ProcessType.Erase
                    ? "Bytes_Erased"
                    : "Bytes_Copied";
                evn.WithProperty(bytesProperty, telemetryModel.BytesProcessed.ToString());
            }

            if (telemetryModel.Metrics.HasFlag(ProcessMetrics.Speed))
            {
                evn.WithProperty("Average_Speed", telemetryModel.AverageSpeed.ToString());
            }

            evn.WithProperty("Time", telemetryModel.TimeElapsed.ToString());

            if (telemetryModel.ErrorCount > 0)
            {
                evn.WithProperty("Error_Count", telemetryModel.ErrorCount.ToString());
            }

            if (telemetryModel.TargetErrorCount > 0)
            {
                evn.WithProperty("Target_Error_Count", telemetryModel.TargetErrorCount.ToString());
            }

            // A non-zero CurrentPass marks a multi-pass run. This block always uses the
            // "Bytes_Erased_Total" key, whatever the process type.
            if (telemetryModel.CurrentPass > 0)
            {
                evn.WithProperty("Pass_Current", telemetryModel.CurrentPass.ToString());
                evn.WithProperty("Pass_Type", telemetryModel.PassType);
                evn.WithProperty("Bytes_Erased_Total",
                    telemetryModel.TotalBytesProcessed.ToString());
            }

            if (telemetryModel.IsVerificationFailed)
            {
                evn.WithProperty(VERIFICATION_FAILED, telemetryModel.IsVerificationFailed.ToString());
            }

            if (telemetryModel.Context != null)
            {
                foreach (var (key, value) in telemetryModel.Context)
                {
                    evn.WithProperty(key, value);
                }
            }

            // Runs last, after all standard and context properties, and so, for example, adds the
            // "Error" property for OnFailed.
            addProperties?.Invoke(evn);
        }

        Fire(evn);
    }
}
