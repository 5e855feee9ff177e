using System;

namespace SelmeZa.UI.MarkupExtensions;

/// <summary>
/// Implemented by markup extensions that resolve their own value.
/// </summary>
public interface IMarkupExtension
{
    /// <summary>
    /// Provides the value for the extension against the XAML service context.
    /// </summary>
    /// <param name="serviceProvider">Avalonia XAML service provider.</param>
    /// <returns>Resolved value for the markup/style usage.</returns>
    public object ProvideValue(IServiceProvider serviceProvider);  
}
