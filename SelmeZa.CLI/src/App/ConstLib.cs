using SelmeZa.Common;

namespace SelmeZa.CLI.App;

/// <summary>
/// Command names, option spellings and sample values of mdcli; the usage examples in Program are
/// built from these and must parse against the settings' option templates.
/// </summary>
public static class ConstLib
{
    public const string PROJECT_NAME = Constants.PRODUCT_NAME;
    public const string PROJECT_EXE = Constants.CLI_NAME;

    public const int GENERAL_ERROR_EXIT_CODE = -1;

    public const string STARTUP_LONG_ARG = "--startup-args";

    public const string LIST_COMMAND = "list";
    public const string INFO_COMMAND = "info";
    public const string CLONE_COMMAND = "clone";
    public const string BACKUP_COMMAND = "backup";
    public const string RESTORE_COMMAND = "restore";
    public const string ERASE_COMMAND = "erase";

    public const string DEVICE_1 = "d1";
    public const string DEVICE_2 = "d2";
    public const string DEVICE_3 = "d3";
    public const string DEVICE_4 = "d4";

    public const string HELP_SYMBOL = "--help";
    public const string IGNORE_WARNING = "--yes";

    public const string SOURCE = "--source";
    public const string TARGET = "--target";

    // The byte range: -b is the offset the job starts at, -c the number of bytes it covers.
    public const string BUFFER = "-b";
    public const string COMPRESSED = "-c";

    public const string MOUNT = "--mount";

    public const string HASH = "--hash";
    public const string HASH_SHORT = "-a";
    public const string HASH_SHA1 = "sha1";
    public const string HASH_SHA512 = "sha512";

    public const string ZIP = "--zip";
    public const string ZIP_SHORT = "-z";
    public const string ZSTD = "--zstd";
    public const string SPLIT = "--split";
    public const string SPLIT_SHORT = "-l";

    public const string SHARE_USER = "--share-user";
    public const string SHARE_PASSWORD = "--share-pass";

    public const string JSON_OUTPUT = "--json";
    public const string JSON_OUTPUT_SHORT = "-j";
    public const string INTERACTIVE_SHORT = "-i";

    public const string PASS_PATTERN = "--pattern";
    public const string PASS_PATTERN_SHORT = "-p";
    public const string ERASE_ALGORITHM_PARAMETER = "-e";
    public const string ERASE_ALGORITHM_OVERWRITE = "overwrite";
    public const string FORMAT_COMMAND = "--format";
}
