using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.SCSI;

/// <summary>
/// Thin win32 adapter that turns a sanitize decision into a concrete CDB. This stays a
/// straight handle-plus-CDB consumer with no policy of its own.
/// </summary>
internal static class WinScsiSanitize
{
    /// <summary>
    /// Upper bound, in seconds, for the drive to answer the sanitize command with its final
    /// GOOD/CHECK CONDITION status.
    /// </summary>
    private const uint COMMAND_TIMEOUT_SECONDS = 600u;

    /// <summary>
    /// SAM status byte carried by <see cref="ScsiResult.ScsiStatus"/> when the command was
    /// delivered. Every non-GOOD value parsed below is therefore issued by the target device.
    /// </summary>
    private const byte SCSI_STATUS_GOOD = 0x00;

    /// <summary>
    /// Issues one sanitize command to the device and reports the outcome.
    /// </summary>
    public static SanitizeResult Start(DriveIoHandle handle, SanitizeAction action, out string? failure)
    {
        failure = null;

        try
        {
            // Data direction 2 with no buffer sends the command with no data phase; only status
            // and sense come back, and the drive has up to ten minutes to return final status.
            ScsiResult completion = ScsiPassthrough.Send(handle, ScsiSanitizeCommand.BuildCdb(action), 2, (byte[]?)null, COMMAND_TIMEOUT_SECONDS);

            // A command that never reached the device has no SCSI status or sense to parse, so the
            // transport description is reported instead.
            if (!completion.Sent)
            {
                failure = completion.Describe();
                return SanitizeResult.Failed;
            }

            if (completion.ScsiStatus != SCSI_STATUS_GOOD)
            {
                // The sense data decides the result, so a non-GOOD status can still map to
                // something other than Failed.
                ScsiSense sense = ScsiSenseParser.Parse(completion.Sense);
                failure = $"SCSI status 0x{completion.ScsiStatus:X2}, sense {sense}";
                return ScsiSenseParser.ToStartResult(sense);
            }

            return SanitizeResult.Success;
        }
        catch (Exception exception)
        {
            // Any exception is turned into a Failed result with its message, so callers never see
            // a throw.
            failure = exception.Message;
            return SanitizeResult.Failed;
        }
    }
}
