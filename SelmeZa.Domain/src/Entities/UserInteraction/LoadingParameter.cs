/*
 * Groups a background task with a description key and a millisecond threshold, all fixed at
 * construction.
 */
using System.Threading.Tasks;

namespace SelmeZa.Domain.Entities.UserInteraction
{
    public class LoadingParameter
    {
        public LoadingParameter(Task backgroundTask, string descriptionKey, int thresholdMs)
        {
            BackgroundTask = backgroundTask;
            DescriptionKey = descriptionKey;
            // No range check is made, so zero or negative values are stored as given.
            ThresholdMs = thresholdMs;
        }

        public Task BackgroundTask { get; }
        public string DescriptionKey { get; }
        public int ThresholdMs { get; }
    }
}
