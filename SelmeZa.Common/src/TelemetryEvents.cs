/*
 * Collects event names as constants, each a capitalized underscore-joined string, so callers share
 * one spelling; they cover global errors, feedback, preferences, theme and dashboard switches, CLI
 * launch and info, auto-update settings and results, and a group of per-drive actions.
 */
namespace SelmeZa.Common
{
	public static class TelemetryEvents
	{
		public const string GLOBAL_ERROR = "Global_Error";
		public const string USER_FEEDBACK = "User_Feedback";
		public const string PREFERENCES_DISABLE_TELEMETRY = "Preferences_Disable_Telemetry";
		public const string SWITCH_THEME = "Switch_Theme";
		public const string LAUNCH_CLI = "Launch_CLI";
		public const string SWITCH_DASHBOARD_SERIAL_NUMBERS = "Switch_Dashboard_Serial_Numbers";
		public const string DISABLE_AUTO_UPDATES = "Disable_Auto_Updates";
		public const string APPLICATION_UPDATE_SUCCESS = "Application_Update_Success";
		/// <summary>
		/// From here the names share the Drive_ prefix, and the screenshot variants extend
		/// Drive_Screenshot with the follow-up action.
		/// </summary>
		public const string DRIVE_OPEN = "Drive_Open";
		public const string DRIVE_SAVE_REPORT = "Drive_Save_Report";
		public const string DRIVE_SHOW_ID_DATA = "Drive_Show_Id_Data";
		public const string DRIVE_SCREENSHOT = "Drive_Screenshot";
		public const string DRIVE_SCREENSHOT_COPY_IMAGE = "Drive_Screenshot_Copy_Image";
		public const string DRIVE_SCREENSHOT_SAVE_PNG = "Drive_Screenshot_Save_Png";
		public const string DRIVE_TAKE_SNAPSHOT = "Drive_Take_Snapshot";
		public const string DRIVE_COMPARE_SNAPSHOTS = "Drive_Compare_Snapshots";
		public const string DRIVE_SET_STATE = "Drive_Set_State";
		public const string DRIVE_SPIN_UP = "Drive_Spin_Up";
		public const string DRIVE_HEALTH_STATUS_HELP = "Drive_Health_Status_Help";
		/// <summary>
		/// Keeps CLI as a capitalized prefix, while Launch_CLI ends with it.
		/// </summary>
		public const string CLI_INFO = "CLI_Info";
	}
}
