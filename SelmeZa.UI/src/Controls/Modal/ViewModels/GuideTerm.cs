namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// Represents a term in a guide with its meaning.
/// </summary>
/// <param name="Name">The term name</param>
/// <param name="Description">The plain-language explanation</param>
public sealed record GuideTerm(
    string Name,
    string Description)
{
    /// <summary>
    /// Gets the full term explanation for display ("{Name} needs {Description}").
    /// </summary>
    public string Text => $"{Name} needs {Description}";
}
