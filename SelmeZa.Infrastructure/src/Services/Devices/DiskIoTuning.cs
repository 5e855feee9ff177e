using SelmeZa.Common.Interfaces.Devices;

namespace SelmeZa.Infrastructure.Services.Devices;

// How hard a drive operation keeps retrying a block before it gives up.
//
// `Default` retries with delays between attempts, for a copy that should get
// as much as possible off the drive. `Fast` drops the delays, for a job where
// someone is waiting on the result. The caller decides which one applies.
public sealed class DiskIoTuning
{
    public static DiskIoTuning Default { get; } = new();

    // Same retry counts as the default, but without any waiting between
    // attempts or before a reconnect.
    public static DiskIoTuning Fast { get; } = new()
    {
        RetryDelaysMs = new Dictionary<int, int> { [0] = 0, [1] = 0 },
        DefaultRetryDelayMs = 0,
        ReconnectDelayMs = 0,
    };

    /// <summary>
    /// A block that still fails is tried this many more times as a whole; zero means one attempt
    /// only.
    /// </summary>
    public int MaxWholeBlockRetries { get; init; } = 2;
    /// <summary>
    /// Keyed by retry index starting at 0; an index missing from the map waits DefaultRetryDelayMs
    /// instead, so with these values the waits are 1000 ms, then 5000 ms.
    /// </summary>
    public IReadOnlyDictionary<int, int> RetryDelaysMs { get; init; } = new Dictionary<int, int>
    {
        [0] = 1000,
        [1] = 5000,
    };
    public int DefaultRetryDelayMs { get; init; } = 3000;
    public int ReconnectDelayMs { get; init; } = 500;
    /// <summary>
    /// How many failed attempts it takes before reads switch to a smaller buffer; the logic that
    /// uses this value lies outside this class.
    /// </summary>
    public int SmallBufferSwitchThreshold { get; init; } = 2;
    public bool ContinueWriteOnError { get; init; } = true;

    // How many chunks a dump may give up on in a row before it concludes this
    // is not a bad patch but a drive that has stopped answering.
    public int MaxConsecutiveSkippedWriteChunks { get; init; } = 1500;

    // How many chunks a verify may go on without reading one before it treats
    // the drive as not answering rather than as having surface errors.
    public int MaxConsecutiveFailedReadChunks { get; init; } = 1500;

    // Upper bound on how long an operation may run without making progress;
    // a chunk is not a constant amount of work, so the counts above alone do
    // not bound the time.
    public TimeSpan MaxTimeWithoutProgress { get; init; } = TimeSpan.FromHours(2);
}
