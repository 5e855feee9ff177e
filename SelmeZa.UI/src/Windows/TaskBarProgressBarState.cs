namespace SelmeZa.UI.Windows;

/// <summary>
/// Describes the state of taskbar progress bar
/// </summary>
public enum TaskBarProgressBarState
{
    /// <summary>
    /// No progress displayed on the taskbar preview.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// The progress is displayed in the preview as a generic progress bar.
    /// </summary>
    Normal = 2,
    
    /// <summary>
    /// The progress is displayed in the preview as a yellow progress bar.
    /// </summary>
    Paused = 8,
    
    /// <summary>
    /// The progress is displayed in the preview as a red progress bar.
    /// </summary>
    Error = 4,
    
    /// <summary>
    /// The progress is displayed as a marquee.
    /// </summary>
    Indeterminate = 1,
}
