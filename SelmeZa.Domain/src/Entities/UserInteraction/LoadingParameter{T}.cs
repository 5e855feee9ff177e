/*
 * Bundles a background task with a description key, a millisecond threshold and the token source
 * that can cancel it; the constructor stores all four unchanged, checking none.
 */
namespace SelmeZa.Domain.Entities.UserInteraction;

public class LoadingParameter<T>
{
    public Task<T> BackgroundTask { get; }
    public string DescriptionKey { get; }
    public int ThresholdMs { get; }
    public CancellationTokenSource CancellationTokenSource { get; }
    
    public LoadingParameter(Task<T> backgroundTask, string descriptionKey, int thresholdMs, CancellationTokenSource cancellationTokenSource)
    {
        BackgroundTask = backgroundTask;
        DescriptionKey = descriptionKey;
        ThresholdMs = thresholdMs;
        CancellationTokenSource = cancellationTokenSource;
    }
}
