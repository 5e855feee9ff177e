/*
 * Name suffixes for update and backup, and the updater executable's file name.
 */
namespace SelmeZa.Common.ProjectConstants;

public static class UpdateConstants
{
    public const string UPDATE = "_update";
    public const string BACKUP = "_backup";
    public const string UPDATER_NAME = "mdupdater.exe";
}
