/*
 * Holds compile-time names, web addresses, registry paths and formats shared across the installer;
 * many values are built from PRODUCT_NAME, CLI_NAME and WEBSITE by const interpolation, so
 * changing one of those changes every value derived from it.
 */
namespace SelmeZa.Common.ProjectConstants
{
    public static class CommonConstants
    {
        public const string PRODUCT_NAME = "SelmeZa";
        public const string CLI_NAME = "mdcli";
        /// <summary>
        /// Joins CLI_NAME with the executable extension to form the command-line file name.
        /// </summary>
        public const string CLI_EXE_NAME = CLI_NAME + ".exe";
        public const string DESKTOP_EXE_NAME = PRODUCT_NAME + ".exe";

        public const string INSTALLER_NAME = PRODUCT_NAME + "Setup";

        public const string COMPANY_NAME = "Torvirix Technology Inc.";
        
        public const string WEBSITE = "disktools.example";
        public const string URL_REF = "?ref=selmeza_app";

        public const string READ_WRITE_ERRORS_HELP_URL = $"https://disktools.example/troubleshooting-disk-read-write-errors/{URL_REF}";
        /// <summary>
        /// URL_REF starts with a question mark, so after the trailing slash it becomes a query
        /// string.
        /// </summary>
        public const string WEBSITE_URL = $"https://{WEBSITE}/{URL_REF}";
        public const string HEALTH_STATUS_HELP_URL = $"https://{WEBSITE}/health-status/{URL_REF}";

        /// <summary>
        /// The _ADDRESS values leave out the scheme and the URL_REF query.
        /// </summary>
        public const string HEALTH_STATUS_HELP_ADDRESS = $"{WEBSITE}/health-status";
        public const string READ_WRITE_ERRORS_HELP_ADDRESS = $"{WEBSITE}/errors";
        public const string CONTACTS_ADDRESS = $"{WEBSITE}/contacts";
        public const string CONTACTS_URL = $"https://{CONTACTS_ADDRESS}";

        /// <summary>
        /// The trailing backslash lets a subkey name be appended directly.
        /// </summary>
        public const string UNINSTALL_REGISTRY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
        public const string MIDDLEWARE_ENDPOINT_HOST = $"app.{WEBSITE}";
        public const string MIDDLEWARE_ENDPOINT_PORT = "5000";
        /// <summary>
        /// Combines scheme, host and port into a base address with no trailing slash.
        /// </summary>
        public const string MIDDLEWARE_ENDPOINT_DOMAIN = $"http://{MIDDLEWARE_ENDPOINT_HOST}:{MIDDLEWARE_ENDPOINT_PORT}";
        public const int MIDDLEWARE_TEXT_MESSAGE_MAX_LENGTH = 255;
        /// <summary>
        /// Two-digit year and 24-hour clock.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yy-MM-dd HH:mm";
        public const string LOGS_ARCHIVE_FILE_NAME = "SelmeZa_Logs.zip";
        public const string APP_DATA_KEY = "AppData";

        public const string WINPE_GUIDE_URL = $"https://{WEBSITE}/winpe";
        public const string WINPE_DOWNLOAD_URL = $"https://{WEBSITE}/download-winpe";
        /// <summary>
        /// Both WinPE values sit on the X: drive; the system drive keeps its trailing backslash so
        /// it works as a root path.
        /// </summary>
        public const string WINPE_DATA_FOLDER = "X:\\ToolsData";
        public const string WINPE_SYSTEM_DRIVE = "X:\\";
    }
}
