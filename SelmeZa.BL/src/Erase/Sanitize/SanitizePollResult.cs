/*
 * Outcomes of polling a sanitize operation; Completed is the default value zero.
 */
using SelmeZa.Common.Exceptions;

namespace SelmeZa.BL.Erase.Sanitize
{
    public enum SanitizePollResult
    {
        Completed,
        ProgressUnavailable,
        DeviceGone,
        NotRunning,
    }
}
