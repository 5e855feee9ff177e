/*
 * Exposes read-only startup options: emulator, automation, test, WinPE, telemetry and update
 * flags, refresh and fetcher intervals, a UI loading threshold, a numeric multiplier,
 * file-emulator paths and a data folder, with ParseArguments taking the raw argument array.
 */
namespace SelmeZa.Common.Interfaces
{
	public interface IStartupArguments
	{
		bool EnableEmulators { get; }

		uint RefreshDevicesTime { get; }

		int UpdateFetcherInterval { get; }

		int ManualUpdateFetcherInterval { get; }

		string[] FileEmulators { get; }

		bool Updated { get; }

		long NumericMultiplier { get; }

		bool EnableAutomationTool { get; }

		bool IsTestMode { get; }

		int TelemetryMonitoringInterval { get; }

		int UILoadingThreshold { get; }

		bool TelemetryDevelopmentMode { get; }

		bool UpdateDevelopmentMode { get; }

		bool TelemetryFileMode { get; }

		bool IsWinPE { get; }

		string DataFolder { get; }

		void ParseArguments(string[] arguments);
	}
}
