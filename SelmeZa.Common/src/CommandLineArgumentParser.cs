using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides command-line argument parsing functionality for checking argument presence and retrieving argument values.
    /// </summary>
    public class CommandLineArgumentParser : ICommandLineArgumentParser
    {
        #region Public methods

        /// <summary>
        /// Checks whether the supplied arguments contain the requested argument.
        /// </summary>
        /// <param name="argument">The argument name to look for.</param>
        /// <param name="arguments">The command-line arguments to search.</param>
        /// <returns>
        /// <see langword="true" /> when the argument exists; otherwise <see langword="false" />.
        /// </returns>
        public bool HasArgument(string argument, string[] arguments)
        {
            var lowerArgument = argument.ToLowerInvariant();
            // A match must be the whole argument, compared case-insensitively, with a single '-'
            // or '/' in front. "/testmode" matches "TestMode", but "--TestMode" and "/TestMode:1"
            // do not.
            return arguments.Any(n =>
                n.HasText() && (n.ToLowerInvariant() == $"-{lowerArgument}" || n.ToLowerInvariant() == $"/{lowerArgument}")
            );
        }

        /// <summary>
        /// Retrieves the value associated with a supplied command-line argument.
        /// </summary>
        /// <param name="argument">The argument name whose value should be extracted.</param>
        /// <param name="arguments">The command-line arguments to inspect.</param>
        /// <returns>
        /// The argument value when found; otherwise <see langword="null" />.
        /// </returns>
        public string? GetArgumentValue(string argument, string[] arguments)
        {
            var lowerArgument = argument.ToLowerInvariant();
            foreach (var currentArgument in arguments)
            {
                if (currentArgument.IsEmpty())
                {
                    continue;
                }

                var loweredValue = currentArgument.ToLowerInvariant();
                // Matching is by prefix, so "/DataFolderX:a" also matches "DataFolder". The first
                // matching argument that contains a colon wins.
                if (!loweredValue.StartsWith($"-{lowerArgument}") && !loweredValue.StartsWith($"/{lowerArgument}"))
                {
                    continue;
                }

                // Only the first colon separates name from value, so "/DataFolder:X:\Data" yields
                // "X:\Data". A matching argument without a colon is skipped and the search goes
                // on.
                var separator = currentArgument.IndexOf(':');
                if (separator > -1)
                {
                    return currentArgument[(separator + 1) ..];
                }
            }

            return null;
        }

        #endregion
    }
}
