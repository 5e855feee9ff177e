using SelmeZa.Common.Extensions;

namespace SelmeZa.Common.Startup
{
    /// <summary>
    /// Applies startup arguments required by the Windows PE environment.
    /// </summary>
    public static class WinPEStartupArguments
    {
        #region Public methods

        /// <summary>
        /// Adds default `WinPE` arguments when the current process is running inside Windows PE.
        /// </summary>
        /// <param name="arguments">The startup arguments to enrich.</param>
        /// <param name="isWinPEEnvironment">Indicates whether the application is running in Windows PE.</param>
        /// <returns>The original arguments, or a copy with `WinPE`-specific defaults applied.</returns>
        public static string[] WithDefaults(string[] arguments, bool isWinPEEnvironment)
        {
            if (!isWinPEEnvironment)
            {
                // Outside Windows PE the caller's own array is returned. Inside it, a new array is
                // always built.
                return arguments;
            }

            var commandLineArgumentParser = new CommandLineArgumentParser();
            var enrichedArguments = arguments.ToList();

            // Ensure the WinPE flag is present so downstream startup parsing enables the mode.
            if (!commandLineArgumentParser.HasArgument(StartupArguments.IS_WIN_PE, arguments))
            {
                // Added in the '/' form that HasArgument accepts.
                enrichedArguments.Add($"/{StartupArguments.IS_WIN_PE}");
            }

            // Provide the default Tools data directory when the launcher has not set one explicitly.
            if (!commandLineArgumentParser.GetArgumentValue(StartupArguments.DATA_FOLDER, arguments).HasText())
            {
                // A bare "/DataFolder" with no colon does not count as a value. It stays in the
                // list, and this default is inserted ahead of it so it is found first.
                enrichedArguments.Insert(0, $"/{StartupArguments.DATA_FOLDER}:X:\\ToolsData");
            }

            return enrichedArguments.ToArray();
        }

        #endregion
    }
}
