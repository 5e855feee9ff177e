/*
 * Builds one Polly pipeline for update checks, created on first read and reused after that. It
 * makes at most two retries after the first try, waiting 1 s and then 2 s, and MaxDelay caps each
 * wait at 2 s.
 */
using SelmeZa.Common.Interfaces;
using Polly;
using Polly.Retry;

namespace SelmeZa.Infrastructure.Services.Helpers;

public class ResiliencePolicies : IResiliencePolicies
{
    /// <summary>
    /// Lazy's default thread-safe mode builds the pipeline once, even when several threads read
    /// UpdateCheckPolicy at the same time.
    /// </summary>
    private readonly Lazy<ResiliencePipeline> __UpdateCheckPolicy
        = new(BuildUpdateCheckPolicy);

    public ResiliencePipeline UpdateCheckPolicy => __UpdateCheckPolicy.Value;

    /// <summary>
    ///     Свои, не пересекающиеся с основными операциями (бэкап/clone/merge) правила: две
    ///     повторные попытки с экспоненциальной паузой.
    /// </summary>
    private static ResiliencePipeline BuildUpdateCheckPolicy()
        => new ResiliencePipelineBuilder()
            .AddRetry(new RetryStrategyOptions
            {
                MaxRetryAttempts = 2,
                Delay           = TimeSpan.FromSeconds(1),
                BackoffType     = DelayBackoffType.Exponential,
                MaxDelay        = TimeSpan.FromSeconds(2)
            })
            .Build();
}
