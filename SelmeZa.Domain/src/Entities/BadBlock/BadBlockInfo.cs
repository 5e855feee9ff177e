namespace SelmeZa.Domain.Entities.BadBlock;

/// <summary>
/// Detailed bad block information
/// </summary>
public class BadBlockInfo
{
    /// <summary>
    /// IO error type (FromDevio + IO)
    /// </summary>
    public IOErrorType ErrorType { get; set; }

    /// <summary>
    /// Discovery time (UTC)
    /// </summary>
    public DateTime DiscoveredAt { get; set; }

    /// <summary>
    /// Retry count (for erase/verify operations)
    /// </summary>
    public int RetryCount { get; set; }
}
