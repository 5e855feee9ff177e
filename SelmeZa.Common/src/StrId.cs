/*
 * Holds the lookup keys as string constants whose value is each constant's own name, so a misspelt
 * key does not compile, while a correctly named one always yields matching text.
 */
namespace SelmeZa.Common;

/// <summary>
/// Names of StringConstants keys, for Str.Get.
/// </summary>
public static class StrId
{
    /// <summary>
    /// Because nameof ties the value to the identifier, renaming a constant also changes the key
    /// text it stands for, and any key stored under the old text stops matching.
    /// </summary>
    public const string CLI_List_Description = nameof(CLI_List_Description);
    public const string CLI_Info_Description = nameof(CLI_Info_Description);
    public const string CLI_Clone_Description = nameof(CLI_Clone_Description);
    public const string CLI_Backup_Description = nameof(CLI_Backup_Description);
    public const string CLI_Restore_Description = nameof(CLI_Restore_Description);
    public const string CLI_Erase_Description = nameof(CLI_Erase_Description);
    public const string CLI_Error_Administrator_Required = nameof(CLI_Error_Administrator_Required);
    public const string CLI_Error_Quotes_Suggestion = nameof(CLI_Error_Quotes_Suggestion);
    public const string CLI_Error_Command_Help = nameof(CLI_Error_Command_Help);
    public const string CLI_Error_Available_Commands = nameof(CLI_Error_Available_Commands);
    public const string CLI_Tip_NetUse_In_Arguments = nameof(CLI_Tip_NetUse_In_Arguments);
}
