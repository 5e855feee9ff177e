/*
 * Reads the ReleaseDate metadata attribute from the assembly that contains this code and formats
 * it for display in the current culture. The stored value is parsed against a fixed set of
 * invariant formats. A value that doesn't parse is returned as stored, and a missing attribute or
 * any error gives an empty string.
 */
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Reflection;

namespace SelmeZa.Infrastructure.Services;

public class AssemblyInfoService
{
    private const string DEFAULT_DISPLAY_DATE_FORMAT = "d";
    private const string RELEASE_DATE_ATTRIBUTE = "ReleaseDate";

    private readonly ILogger<AssemblyInfoService> __Logger;

    public AssemblyInfoService(ILogger<AssemblyInfoService> logger)
    {
        __Logger = logger;
    }

    public string GetAssemblyReleaseDate(string userFormat = DEFAULT_DISPLAY_DATE_FORMAT)
    {
        try
        {
            var releaseDate = Assembly.GetExecutingAssembly()
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == RELEASE_DATE_ATTRIBUTE)?.Value;

            if (string.IsNullOrWhiteSpace(releaseDate))
            {
                return string.Empty;
            }

            // A stored value in any listed form, such as yyyy-MM-dd, is reformatted with
            // userFormat; the default "d" gives the current culture's short date.
            return DateTime.TryParseExact(
                releaseDate,
                __StoredDateFormats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var dt)
                ? dt.ToString(userFormat, CultureInfo.CurrentCulture)
                : releaseDate;
        }
        catch (Exception ex)
        {
            __Logger.LogWarning(ex, "Error retrieving assembly release date");
            return string.Empty;
        }
    }

    private static readonly string[] __StoredDateFormats =
    {
        "yyyy-MM-dd",
        "MM/dd/yyyy",
        "MM.dd.yyyy",
        "MM-dd-yyyy"
    };
}
