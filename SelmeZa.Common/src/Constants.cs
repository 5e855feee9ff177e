/*
 * Shared compile-time values for product and executable names, file extensions, byte-size units,
 * endpoints, registry and folder names, and validation and display settings, referenced across the
 * solution.
 */
namespace SelmeZa.Common;

public static class Constants
{
    public const string PRODUCT_NAME = "SelmeZa";
    public const string CLI_NAME = "mdcli";

    public const string CLI_EXE_NAME = "mdcli.exe";
    public const string DESKTOP_EXE_NAME = PRODUCT_NAME + ".exe";

    public const string WEBSITE = "product.example";
    public const string DB_NAME = "data.db";
    public const string MIDDLEWARE_ENDPOINT_DOMAIN = "http://localhost:5000";

    /// <summary>
    /// The bytes 'P', 'K', 3, 4 begin a ZIP local file header; this is static readonly rather than
    /// const because C# allows no const arrays.
    /// </summary>
    public static readonly byte[] ZIP_SIGNATURE = [(byte)'P', (byte)'K', 3, 4];
    /// <summary>
    /// 2 × 1,048,576 = 2,097,152 bytes; it may use BYTES_IN_MiB before that constant's declaration
    /// because const values are resolved at compile time.
    /// </summary>
    public const int DEFAULT_IO_BUFFER_SIZE = 2 * BYTES_IN_MiB;
    public const int BYTES_IN_KiB = 1024;
    public const int BYTES_IN_MiB = 1024 * BYTES_IN_KiB;
    /// <summary>
    /// The cast makes the multiplication long, so BYTES_IN_TiB (2^40) is computed without int
    /// overflow.
    /// </summary>
    public const long BYTES_IN_GiB = (long)BYTES_IN_MiB * 1024;
    public const long BYTES_IN_TiB = BYTES_IN_GiB * 1024;
    /// <summary>
    /// Decimal (SI) units beside the binary ones above, e.g. BYTES_IN_GB = 1,000,000,000 versus
    /// BYTES_IN_GiB = 1,073,741,824.
    /// </summary>
    public const int BYTES_IN_KB = 1000;
    public const int BYTES_IN_MB = 1000 * BYTES_IN_KB;
    public const long BYTES_IN_GB = (long)BYTES_IN_MB * 1000; 
    public const long BYTES_IN_TB = BYTES_IN_GB * 1000;
    public const string FIRST_SPLIT_FILE_EXTENSION = ".001";
    public const string ZIP_FILE_EXTENSION = ".zip";
    public const string SPLIT_ZIP_FILE_EXTENSION = ".z01";
    public const string RAW_FILE_EXTENSION = ".raw";
    public const string UPDATER_NAME = "mdupdater.exe";
    public const string INSTALLER_NAME = $"{PRODUCT_NAME}Setup";
    public const string EXPECTED_CONFIRMATION = "yes";
    public const int HTTP_SUCCESS = 200;

    public const int MIDDLEWARE_TEXT_MESSAGE_MAX_LENGTH = 255;

    public const string UNINSTALL_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    public const string DOWNLOADS_FOLDER = "Downloads";
    public const string EMAIL_VALIDATION_PATTERN = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
    public const string ELLIPSIS = "…";
    public const int NAME_TRIM_PREFIX_LENGTH = 25;
    public const int FILE_PATH_TRIM_PREFIX_LENGTH = 15;
    public const string DOWNLOAD_DOMAIN_NAME = "https://dl.vendor.example";
}
