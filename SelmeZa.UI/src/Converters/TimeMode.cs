namespace SelmeZa.UI.Converters;

/// <summary>
/// Representation of the time
/// </summary>
public enum TimeMode
{
    /// <summary>
    /// Nothing matched
    /// </summary>
    None,
    
    /// <summary>
    /// Time left
    /// </summary>
    Left,
    
    /// <summary>
    /// Time ago to display
    /// </summary>
    Ago
}
