namespace SelmeZa.Infrastructure.Native.NVMe;

/// <summary>
/// NVMe Identify (admin opcode 06h) wire-level constants.
/// </summary>
public static class NvmeIdentifyCommand
{
    /// <summary>
    /// Opcode of the Identify Command.
    /// </summary>
    public const byte OPCODE = 0x06;

    /// <summary>
    /// Controller or Namespace Structure — Namespace.
    /// </summary>
    public const uint CNS_NAMESPACE = 0x00;

    /// <summary>
    /// Controller or Namespace Structure — Controller.
    /// </summary>
    public const uint CNS_CONTROLLER = 0x01;

    /// <summary>
    /// Number of leading bytes of Identify data that are checked for an answer.
    /// </summary>
    private const int ANSWER_CHECKED_LENGTH = 0x200;

    /// <summary>
    /// Checks whether Identify data carry an answer.
    /// </summary>
    /// <param name="data">
    /// 4096 bytes of Identify data.
    /// </param>
    /// <returns>
    /// <c>true</c> when the data hold an answer, <c>false</c> when erased.
    /// </returns>
    public static bool IsAnswered(ReadOnlySpan<byte> data) => data[..ANSWER_CHECKED_LENGTH].ContainsAnyExcept((byte)0);
}
