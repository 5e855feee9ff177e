/*
 * Pass-through flag values, register bit masks and a helper that records a failure message.
 */
namespace SelmeZa.Infrastructure.Native.ATA.Security;

internal static partial class WinAtaSecurity
{
    private const ushort ATA_FLAGS_DRDY_REQUIRED = 1;

    private const ushort ATA_FLAGS_DATA_OUT = 4;

    private const byte DEVICE_REGISTER = 0b10100000; // Mandatory fixed bits

    private const byte STATUS_ERROR_BIT = 1 << 0;

    private const byte ERROR_ABORT_BIT = 1 << 2;

    /// <summary>
    /// Lets a caller write return Fail(out failure, reason), setting the message and returning
    /// false in one step.
    /// </summary>
    private static bool Fail(out string failure, string reason)
    {
        failure = reason;
        return false;
    }
}
