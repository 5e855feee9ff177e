using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Native.SCSI;

/// <summary>
/// Sense key with additional sense code and qualifier (SPC).
/// </summary>
public readonly record struct ScsiSense(byte SenseKey, byte Asc, byte Ascq)
{
    public override string ToString() => $"key 0x{SenseKey:X1}, ASC/ASCQ 0x{Asc:X2}/0x{Ascq:X2}";
}

public static class ScsiSenseParser
{
    private const byte KEY_NOT_READY = 0x2;
    private const byte KEY_ILLEGAL_REQUEST = 0x5;
    private const byte KEY_MEDIUM_ERROR = 0x3;

    /// <summary>
    /// Reads fixed (70h/71h) or descriptor (72h/73h) format sense data. Anything shorter or of
    /// another response code gives the empty sense.
    /// </summary>
    public static ScsiSense Parse(byte[]? sense)
    {
        if (sense is null || sense.Length < 4)
            return default;

        return (sense[0] & 0x7F) switch
        {
            0x70 or 0x71 when sense.Length >= 14 => new ScsiSense((byte)(sense[2] & 0x0F), sense[12], sense[13]),
            0x70 or 0x71 => new ScsiSense((byte)(sense[2] & 0x0F), 0, 0),
            0x72 or 0x73 => new ScsiSense((byte)(sense[1] & 0x0F), sense[2], sense[3]),
            _ => default,
        };
    }

    /// <summary>
    /// What a refused SANITIZE start means (SBC-4): a sanitize already running, the device in
    /// the sanitize failure state, sanitize blocked by a freeze, or a plain failure.
    /// </summary>
    public static SanitizeResult ToStartResult(ScsiSense sense) => sense switch
    {
        // LOGICAL UNIT NOT READY, SANITIZE IN PROGRESS
        { SenseKey: KEY_NOT_READY, Asc: 0x04, Ascq: 0x1B } => SanitizeResult.AlreadyRunning,
        // SANITIZE COMMAND FAILED
        { SenseKey: KEY_MEDIUM_ERROR or KEY_ILLEGAL_REQUEST or KEY_NOT_READY, Asc: 0x31, Ascq: 0x03 } => SanitizeResult.InFailureMode,
        // COMMAND SEQUENCE ERROR: SAT reports a frozen sanitize feature set with it
        { SenseKey: KEY_ILLEGAL_REQUEST, Asc: 0x2C, Ascq: 0x00 } => SanitizeResult.Frozen,
        _ => SanitizeResult.Failed,
    };
}

/// <summary>
/// The SCSI SANITIZE (48h) CDB of SBC-4.
/// </summary>
public static class ScsiSanitizeCommand
{
    public const byte OPCODE = 0x48;

    private const byte IMMED = 0x80;
    private const byte AUSE = 0x20;

    public const byte SERVICE_OVERWRITE = 0x01;
    public const byte SERVICE_BLOCK_ERASE = 0x02;
    public const byte SERVICE_CRYPTOGRAPHIC_ERASE = 0x03;
    public const byte SERVICE_EXIT_FAILURE_MODE = 0x1F;

    /// <summary>
    /// IMMED makes the device answer once the sanitize has started; AUSE allows leaving a failed
    /// sanitize without repeating it. The command carries no parameter list.
    /// </summary>
    public static byte[] BuildCdb(SanitizeAction action)
    {
        byte service = action switch
        {
            SanitizeAction.Overwrite => SERVICE_OVERWRITE,
            SanitizeAction.BlockErase => SERVICE_BLOCK_ERASE,
            SanitizeAction.CryptoErase => SERVICE_CRYPTOGRAPHIC_ERASE,
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, "The action has no SCSI translation"),
        };
        return [OPCODE, (byte)(IMMED | AUSE | service), 0, 0, 0, 0, 0, 0, 0, 0];
    }
}
