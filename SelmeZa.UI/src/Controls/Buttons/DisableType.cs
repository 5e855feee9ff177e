namespace SelmeZa.UI.Controls.Buttons;

/// <summary>
/// Determines the disabled state appearance of the button.
/// </summary>
public enum DisableType
{
    /// <summary>
    /// Normal enabled button.
    /// </summary>
    Enabled,

    /// <summary>
    /// Button is prevented from being clicked, but looks like enabled.
    /// </summary>
    HalfDisabled,

    /// <summary>
    /// Complete disabled state.
    /// </summary>
    Disabled
}
