/*
 * Builds a caption strip in code: a right-docked row of minimize, maximize and close buttons, with
 * the app name filling the rest. Button clicks and left presses outside any button both reach the
 * hosting Window through Do, which does nothing when the control is not inside a Window. The
 * glyphs and the name take their colour from the SecondaryTextColor resource and follow its
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace SelmeZa.UI.Controls.TitleBar;

/// <summary>
/// The main window's own title bar: the name, a drag area, and minimize, maximize and close.
/// </summary>
public class WindowTitleBar : UserControl
{
    public WindowTitleBar()
    {
        var minimize = new TitleBarButton { Content = Glyph("M0,5 H10") };
        var maximize = new TitleBarButton { Content = Glyph("M0,0 H10 V10 H0 Z") };
        var close = new TitleBarButton(Icon.TitleBarButtonClose) { Content = Glyph("M0,0 L10,10 M10,0 L0,10"), Classes = { "HeaderClose" } };
        minimize.Click += (_, _) => Do(window => window.WindowState = WindowState.Minimized);
        // Maximized goes to Normal; Normal, Minimized or any other state goes to Maximized.
        maximize.Click += (_, _) => Do(window => window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
        close.Click += (_, _) => Do(window => window.Close());

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { minimize, maximize, close } };
        DockPanel.SetDock(buttons, Dock.Right);
        // The transparent background makes the empty parts of the strip hit-testable, so presses
        // there reach OnPointerPressed.
        Content = new DockPanel
        {
            Background = Brushes.Transparent,
            Children =
            {
                buttons,
                new Text { Text = "SelmeZa", VerticalAlignment = VerticalAlignment.Center, [!TextBlock.ForegroundProperty] = this.GetResourceObservable("SecondaryTextColor", value => value is Color color ? new SolidColorBrush(color) : value).ToBinding() }
            }
        };
    }

    private Avalonia.Controls.Shapes.Path Glyph(string data) => new()
    {
        Data = Geometry.Parse(data),
        StrokeThickness = 1,
        [!Avalonia.Controls.Shapes.Shape.StrokeProperty] = this.GetResourceObservable("SecondaryTextColor", value => value is Color color ? new SolidColorBrush(color) : value).ToBinding()
    };

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Presses whose source is a Button are skipped, so the caption buttons still click instead
        // of dragging the window.
        if (e.Source is not Button && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            Do(window => window.BeginMoveDrag(e));
    }

    private void Do(Action<Window> action)
    {
        if (TopLevel.GetTopLevel(this) is Window window)
            action(window);
    }
}
