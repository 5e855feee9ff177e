/*
 * Turns a DataGrid's SizeChanged and Sorting events into bindable commands. Each event has a
 * command property and a parameter property, all registered as styled properties so they can be
 * bound in XAML. Handlers are attached with the behavior and removed when it detaches. When an
 * event fires, its command runs only if CanExecute agrees. The configured parameter is passed when
 * it is set; otherwise the event's own args are passed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using System.Windows.Input;

namespace SelmeZa.UI.Behaviors;

public class DataGridBehavior : Behavior<DataGrid>
{
    public static readonly StyledProperty<ICommand?> SizeChangedCommandProperty =
        AvaloniaProperty.Register<DataGridBehavior, ICommand?>(nameof(SizeChangedCommand));

    public ICommand? SizeChangedCommand
    {
        get => GetValue(SizeChangedCommandProperty);
        set => SetValue(SizeChangedCommandProperty, value);
    }


    public static readonly StyledProperty<object?> SizeChangedCommandParameterProperty =
        AvaloniaProperty.Register<DataGridBehavior, object?>(nameof(SizeChangedCommandParameter));

    public object? SizeChangedCommandParameter
    {
        get => GetValue(SizeChangedCommandParameterProperty);
        set => SetValue(SizeChangedCommandParameterProperty, value);
    }


    public static readonly StyledProperty<ICommand?> SortingChangedCommandProperty =
        AvaloniaProperty.Register<DataGridBehavior, ICommand?>(nameof(SortingChangedCommand));

    public ICommand? SortingChangedCommand
    {
        get => GetValue(SortingChangedCommandProperty);
        set => SetValue(SortingChangedCommandProperty, value);
    }


    public static readonly StyledProperty<object?> SortingChangedCommandParameterProperty =
        AvaloniaProperty.Register<DataGridBehavior, object?>(nameof(SortingChangedCommandParameter));

    public object? SortingChangedCommandParameter
    {
        get => GetValue(SortingChangedCommandParameterProperty);
        set => SetValue(SortingChangedCommandParameterProperty, value);
    }


    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject != null)
        {
            AssociatedObject.SizeChanged += OnSizeChanged;
            AssociatedObject.Sorting += OnSorting;
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject != null)
        {
            AssociatedObject.SizeChanged -= OnSizeChanged;
            AssociatedObject.Sorting -= OnSorting;
        }
    }

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // CanExecute is asked with the configured parameter, even when that is null. Execute
        // receives the SizeChangedEventArgs in that case. A null command counts as not executable.
        if (SizeChangedCommand?.CanExecute(SizeChangedCommandParameter) ?? false)
            SizeChangedCommand.Execute(SizeChangedCommandParameter ?? e);
    }

    private void OnSorting(object? sender, DataGridColumnEventArgs e)
    {
        // Same pattern as size changes: with no parameter set, the command gets the
        // DataGridColumnEventArgs, which carries the column being sorted.
        if (SortingChangedCommand?.CanExecute(SortingChangedCommandParameter) ?? false)
            SortingChangedCommand.Execute(SortingChangedCommandParameter ?? e);
    }
}
