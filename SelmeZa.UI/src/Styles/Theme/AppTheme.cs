namespace SelmeZa.UI.Styles.Theme;

/// <summary>
/// Determines the visual theme for the application.
/// </summary>
public enum AppTheme
{
    /// <summary>
    /// Light or dark visual theme.
    /// </summary>
    Light,
    Dark
}
