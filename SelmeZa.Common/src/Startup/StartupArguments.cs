using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Common.Startup
{
    /// <summary>
    /// Represents parsed startup arguments and exposes the application settings derived from them.
    /// </summary>
    public class StartupArguments : IStartupArguments
    {
        #region Constants

        /// <summary>
        /// The command-line flag that marks the beginning of the startup arguments.
        /// </summary>
        public const string CLI_BEGINNING_FLAG = "--startup-args";

        /// <summary>
        /// The switch name that marks the Windows PE environment.
        /// </summary>
        public const string IS_WIN_PE = "IsWinPE";

        /// <summary>
        /// The argument name that carries the data folder path.
        /// </summary>
        public const string DATA_FOLDER = "DataFolder";

        #endregion

        #region Private fields

        private readonly ICommandLineArgumentParser commandLineArgumentParser;

        /// <summary>
        /// Keys are lowercase only, so "/NumericMultiplier:G" finds no entry. Values are binary:
        /// 'g' is 2^30, 'm' is 2^20, 'k' is 2^10.
        /// </summary>
        private readonly Dictionary<char, long> numericMultipliers = new()
        {
            {'g', 1073741824L}, {'m', 1048576L}, {'k', 1024L}
        };
        #endregion

        #region Properties

        /// <inheritdoc />
        public bool EnableEmulators { get; private set; }

        /// <inheritdoc />
        public uint RefreshDevicesTime { get; private set; }

        /// <inheritdoc />
        public int UpdateFetcherInterval { get; private set; }

        /// <inheritdoc />
        public string[] FileEmulators { get; private set; }

        /// <inheritdoc />
        public bool Updated { get; private set; }

        /// <inheritdoc />
        public long NumericMultiplier { get; private set; }

        /// <inheritdoc />
        public bool EnableAutomationTool { get; private set; }

        /// <inheritdoc />
        public bool IsTestMode { get; private set; }

        /// <inheritdoc />
        public int TelemetryMonitoringInterval { get; private set; }

        public int UILoadingThreshold { get; private set; }

        /// <inheritdoc />
        public int ManualUpdateFetcherInterval { get; private set; }

        /// <inheritdoc />
        public bool TelemetryDevelopmentMode { get; private set; }

        /// <inheritdoc />
        public bool UpdateDevelopmentMode { get; private set; }

        /// <inheritdoc />
        public bool TelemetryFileMode { get; private set; }

        /// <inheritdoc />
        public bool IsWinPE { get; private set; }

        /// <inheritdoc />
        public string DataFolder { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupArguments" /> class.
        /// </summary>
        /// <param name="commandLineArgumentParser">The parser used to read command-line values.</param>
        public StartupArguments(ICommandLineArgumentParser commandLineArgumentParser) =>
            this.commandLineArgumentParser = commandLineArgumentParser;

        #endregion

        #region Public methods

        /// <summary>
        /// Parses all startup arguments from the supplied command-line values.
        /// </summary>
        /// <param name="arguments">The command-line arguments to parse.</param>
        public void ParseArguments(string[] arguments)
        {
            // Resolve each boolean flag from the command line.
            var enableEmulators = commandLineArgumentParser.HasArgument("EnableEmulators", arguments);
            var updated = commandLineArgumentParser.HasArgument("Updated", arguments);
            var enableAutomationTool = commandLineArgumentParser.HasArgument("EnableAutomationTool", arguments);
            var isTestMode = commandLineArgumentParser.HasArgument("TestMode", arguments);
            var telemetryDevelopmentMode = commandLineArgumentParser.HasArgument("TelemetryDevelopmentMode", arguments);
            var telemetryFileMode = commandLineArgumentParser.HasArgument("TelemetryFileMode", arguments);
            var updateDevelopmentMode = commandLineArgumentParser.HasArgument("UpdateDevelopmentMode", arguments);
            var isWinPE = commandLineArgumentParser.HasArgument(IS_WIN_PE, arguments);

            // Flags are reassigned on every call, so a second ParseArguments clears any flag
            // absent from the new arguments. The value properties below change only when a valid
            // value is present; otherwise they keep their previous value.
            EnableEmulators = enableEmulators;
            Updated = updated;
            EnableAutomationTool = enableAutomationTool;
            IsTestMode = isTestMode;
            TelemetryDevelopmentMode = telemetryDevelopmentMode;
            UpdateDevelopmentMode = updateDevelopmentMode;
            TelemetryFileMode = telemetryFileMode;
            IsWinPE = isWinPE;

            // Parse the optional refresh interval value.
            var refreshDevicesTime = commandLineArgumentParser.GetArgumentValue("RefreshDevicesTime", arguments);
            // Values that fail to parse, including negatives, are ignored, and RefreshDevicesTime
            // is left unchanged. The value is stored as given, with no unit conversion.
            if (refreshDevicesTime.HasText() && uint.TryParse(refreshDevicesTime, out var refreshDevicesTimeUint))
            {
                RefreshDevicesTime = refreshDevicesTimeUint;
            }

            // Store the update fetcher interval as a positive millisecond value.
            var updateFetcherIntervalArgument = commandLineArgumentParser.GetArgumentValue("UpdateFetcherInterval", arguments);
            if (updateFetcherIntervalArgument.HasText() && int.TryParse(updateFetcherIntervalArgument, out var updateFetcherIntervalInt) && updateFetcherIntervalInt > 0)
            {
                // Given in seconds and stored in milliseconds: "/UpdateFetcherInterval:30" gives
                // 30000. Zero and negative values are ignored.
                UpdateFetcherInterval = updateFetcherIntervalInt * 1000;
            }

            var manualUpdateFetcherInterval = commandLineArgumentParser.GetArgumentValue("ManualUpdateFetcherInterval", arguments);
            if (manualUpdateFetcherInterval.HasText() && int.TryParse(manualUpdateFetcherInterval, out var manualUpdateFetcherIntervalInt) && manualUpdateFetcherIntervalInt > 0)
            {
                // Same conversion as above: seconds in, milliseconds stored, and only values above
                // zero are used.
                ManualUpdateFetcherInterval = manualUpdateFetcherIntervalInt * 1000;
            }

            // Split the emulator list into individual values.
            var fileEmulators = commandLineArgumentParser.GetArgumentValue("FileEmulators", arguments);
            if (fileEmulators.HasText())
            {
                // A non-empty emulator list turns EnableEmulators on even without that flag. The
                // split does not trim entries, so "a, b" yields "a" and " b".
                EnableEmulators = true;
                FileEmulators = fileEmulators.Split(',');
            }

            // Parse the optional telemetry monitoring interval.
            var telemetryMonitoringInterval = commandLineArgumentParser.GetArgumentValue("TelemetryMonitoringInterval", arguments);
            if (telemetryMonitoringInterval.HasText() && int.TryParse(telemetryMonitoringInterval, out var telemetryMonitoringIntervalInt))
            {
                // There is no range check here, so zero and negative values are stored as given.
                TelemetryMonitoringInterval = telemetryMonitoringIntervalInt;
            }

            // Parse the optional UI loading threshold value.
            var uiLoadingThreshold = commandLineArgumentParser.GetArgumentValue("UILoadingThreshold", arguments);
            if (uiLoadingThreshold.HasText() && int.TryParse(uiLoadingThreshold, out var uiLoadingThresholdInt))
            {
                UILoadingThreshold = uiLoadingThresholdInt;
            }

            // Optional data folder path passed by the PE launcher
            var dataFolder = commandLineArgumentParser.GetArgumentValue(DATA_FOLDER, arguments);
            if (dataFolder.HasText())
            {
                // Replaced only when a value is given. Otherwise DataFolder stays unset on a fresh
                // instance.
                DataFolder = dataFolder;
            }

            // Resolve the numeric multiplier value.
            SetNumericMultiplier(arguments);
        }

        /// <summary>
        /// Determines the numeric multiplier from the supplied arguments.
        /// </summary>
        /// <param name="arguments">The command-line arguments to inspect.</param>
        private void SetNumericMultiplier(string[] arguments)
        {
            // Read the multiplier value from either the command line or default emulator mode.
            var numericMultiplierArgument = commandLineArgumentParser.GetArgumentValue("NumericMultiplier", arguments);
            // char.TryParse accepts exactly one character, so "mb" fails and falls through to the
            // emulator default.
            if (numericMultiplierArgument.HasText() && char.TryParse(numericMultiplierArgument, out var numericMultiplierChar) &&
                numericMultipliers.TryGetValue(numericMultiplierChar, out var numericMultiplier))
            {
                NumericMultiplier = numericMultiplier;
                return;
            }

            // This runs after ParseArguments has handled FileEmulators, so an emulator list alone
            // also selects the 1 MiB default. Otherwise NumericMultiplier keeps its previous
            // value.
            if (EnableEmulators)
            {
                NumericMultiplier = 1048576L;
            }
        }
        #endregion
    }
}
