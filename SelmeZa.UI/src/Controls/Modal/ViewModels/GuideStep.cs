namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// Represents a single numbered step in a Getting Started guide.
/// </summary>
/// <param name="Number">The step number (1, 2, 3, etc.)</param>
/// <param name="Text">The instruction text for this step</param>
/// <param name="LinkUrl">Optional URL to open when the link is clicked</param>
/// <param name="LinkText">Optional text to display as the clickable link</param>
public sealed record GuideStep(
    int Number,
    string Text,
    string? LinkUrl = null,
    string? LinkText = null)
{
    /// <summary>
    /// Gets the formatted step number text (e.g., "1.", "2.", etc.)
    /// </summary>
    public string NumberText => $"{Number}.";

    /// <summary>
    /// Gets a value indicating whether this step contains a clickable link.
    /// </summary>
    public bool HasLink => !string.IsNullOrEmpty(LinkUrl);
}
