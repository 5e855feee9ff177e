namespace SelmeZa.Domain.Entities.Snapshots;

/// <summary>
/// Helper class to produce standardized keys for the deviceHistory dictionary.
/// Critical: the values must match the putKeyValueInDeviceHistory call from the used translation keys.. 
/// </summary>
public static class DriveHistoryKey
{
    private const string SEPARATOR = "⯻";

    /// <summary>
    /// Both parts are trimmed, so " A " and "B" give "A⯻B"; a null part adds nothing and leaves the
    /// separator alone.
    /// </summary>
    public static string From(string model, string serial) =>
         model?.Trim() + SEPARATOR + serial?.Trim();
}
