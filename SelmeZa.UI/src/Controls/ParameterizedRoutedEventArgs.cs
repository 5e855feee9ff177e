using Avalonia.Interactivity;

namespace SelmeZa.UI.Controls;

/// <summary>
/// A routed event that carries one value, e.g. the page number that was clicked.
/// </summary>
public class ParameterizedRoutedEventArgs<T>(RoutedEvent routedEvent, T parameter) : RoutedEventArgs(routedEvent)
{
    public T Parameter { get; } = parameter;
}
