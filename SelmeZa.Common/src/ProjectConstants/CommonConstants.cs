/*
 * Product-wide string constants: executable, installer and logs archive names derived from the
 * product and CLI names, help and contact links built from the website host plus a shared referral
 * query, the middleware endpoint, a display date format, the uninstall registry path and WinPE
 * locations.
 */
namespace SelmeZa.Common.ProjectConstants;

public static class CommonConstants
{
    public const string PRODUCT_NAME = "SelmeZa";
    public const string CLI_NAME = "mdcli";
    /// <summary>
    /// Built by appending the extension to CLI_NAME, so renaming the CLI changes both.
    /// </summary>
    public const string CLI_EXE_NAME = CLI_NAME + ".exe";
    public const string DESKTOP_EXE_NAME = PRODUCT_NAME + ".exe";
    public const string INSTALLER_NAME = PRODUCT_NAME + "Setup";
    public const string COMPANY_NAME = "Torvirix Technology Inc.";
    public const string WEBSITE = "toolsite.example";
    public const string URL_REF = "?ref=selmeza_app";
    public const string READ_WRITE_ERRORS_HELP_URL = "https://toolsite.example/troubleshooting-disk-read-write-errors/" + URL_REF;
    /// <summary>
    /// A const interpolated string is allowed here because WEBSITE is itself a const string.
    /// </summary>
    public const string WEBSITE_URL = $"https://{WEBSITE}/" + URL_REF;
    public const string HEALTH_STATUS_HELP_URL = $"https://toolsite.example/health-status/" + URL_REF;
    /// <summary>
    /// The ADDRESS constants hold host and path without a scheme and without URL_REF, unlike the
    /// matching URL constants.
    /// </summary>
    public const string HEALTH_STATUS_HELP_ADDRESS = "toolsite.example/health-status";
    public const string READ_WRITE_ERRORS_HELP_ADDRESS = "toolsite.example/errors";
    public const string CONTACTS_ADDRESS = "toolsite.example/contacts";
    /// <summary>
    /// Prefixes the scheme to CONTACTS_ADDRESS, so the two always point to the same place.
    /// </summary>
    public const string CONTACTS_URL = "https://" + CONTACTS_ADDRESS;
    /// <summary>
    /// Windows lists uninstallable programs under this key; the trailing backslash lets a program
    /// key name be appended directly.
    /// </summary>
    public const string UNINSTALL_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    public const string MIDDLEWARE_ENDPOINT_HOST = "app.toolsite.example";
    public const string MIDDLEWARE_ENDPOINT_PORT = "5000";
    /// <summary>
    /// Joins scheme, host and port with a colon; the scheme is plain http, and the port is stored
    /// as a string so it concatenates into a const.
    /// </summary>
    public const string MIDDLEWARE_ENDPOINT_DOMAIN = "http://" + MIDDLEWARE_ENDPOINT_HOST + ":" + MIDDLEWARE_ENDPOINT_PORT;
    public const int MIDDLEWARE_TEXT_MESSAGE_MAX_LENGTH = 255;

    /// <summary>
    /// Two-digit year, month, day, then 24-hour time to the minute, with no seconds.
    /// </summary>
    public const string DATE_TIME_FORMAT = "yy-MM-dd HH:mm";

    public const string LOGS_ARCHIVE_FILE_NAME = PRODUCT_NAME + "_Logs.zip";

    public const string APP_DATA_KEY = "AppData";

    /// <summary>
    /// Unlike the help links above, the WinPE links carry no URL_REF query.
    /// </summary>
    public const string WINPE_GUIDE_URL = $"https://{WEBSITE}/winpe";
    public const string WINPE_DOWNLOAD_URL = $"https://{WEBSITE}/download-winpe";
    /// <summary>
    /// Both WinPE paths sit on the X: drive, the data folder inside the system drive root.
    /// </summary>
    public const string WINPE_DATA_FOLDER = @"X:\ToolsData";
    public const string WINPE_SYSTEM_DRIVE = @"X:\";
}
