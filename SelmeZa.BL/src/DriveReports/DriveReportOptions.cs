namespace SelmeZa.BL.DriveReports;
/// <summary>
/// Selects which optional sections a drive report includes.
/// </summary>
public sealed record DriveReportOptions(
    bool IncludeCapabilities,
    bool IncludeSmart,
    bool IncludeHistory,
    bool IncludeNamespaces) {
    /// <summary>The command-line selection: every live-device section, without history.</summary>
    public static DriveReportOptions CommandLine { get; } = new(
        IncludeCapabilities: true,
        IncludeSmart: true,
        IncludeHistory: false,
        IncludeNamespaces: true);
}
