/*
 * Holds relative endpoint paths as constants; the update-rules path ends with an empty nocache
 * query value.
 */
namespace SelmeZa.Common
{
	public static class Endpoints
	{
		public const string CRASH_REQUEST = "crash-request";
		public const string FEEDBACK_REQUEST = "feedback-request";
		public const string UPDATE_RULES_FILE_PATH = "selmeza/md_updates.json?nocache=";
	}
}
