/*
 * Exposes one Polly ResiliencePipeline, named for update checks.
 */
using Polly;

namespace SelmeZa.Common.Interfaces
{
	public interface IResiliencePolicies
	{
		ResiliencePipeline UpdateCheckPolicy { get; }
	}
}
