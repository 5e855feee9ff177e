using System;

namespace SelmeZa.UI.Windows;

/// <summary>
/// Platform features of <see cref="AppWindow"/>.
/// </summary>
public interface IAppWindowPlatformFeatures
{
    /// <summary>
    /// Sets the visual state of the taskbar bar.
    /// </summary>
    /// <param name="state">The state.</param>
    void SetTaskBarProgressBarState(TaskBarProgressBarState state);

    /// <summary>
    /// Sets the value of the taskbar bar.
    /// </summary>
    /// <param name="currentValue">The current value.</param>
    /// <param name="totalValue">The total value.</param>
    void SetTaskBarProgressBarValue(UInt64 currentValue, UInt64 totalValue);
}
