using Avalonia.Controls;

namespace SelmeZa.UI.DependencyInjection;

/// <summary>
/// Pairs a view model type with the factory of the view that shows it.
/// </summary>
public record ViewLocationDescriptor(Type ViewModel, Func<Control> Factory);
