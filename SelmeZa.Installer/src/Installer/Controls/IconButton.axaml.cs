/*
 * A Button with an image icon and icon size properties (24 by 24 by default) that sets the :icon
 * pseudo-class whenever Icon is non-null, so styles can lay out buttons with and without an icon
 * differently.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SelmeZa.Installer.Controls;

public class IconButton : Button
{
    public static readonly StyledProperty<IImage> IconProperty =
        AvaloniaProperty.Register<IconButton, IImage>(nameof(Icon));

    public static readonly StyledProperty<double> IconWidthProperty =
        AvaloniaProperty.Register<IconButton, double>(nameof(IconWidth), 24);

    public static readonly StyledProperty<double> IconHeightProperty =
        AvaloniaProperty.Register<IconButton, double>(nameof(IconHeight), 24);

    public IImage Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public double IconWidth
    {
        get => GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public double IconHeight
    {
        get => GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    static IconButton()
    {
        // Registered once for the class, this handler runs for every IconButton instance each time
        // its Icon changes, including the first assignment.
        IconProperty.Changed.AddClassHandler<IconButton>((x, e) => x.OnIconChanged(e));
    }

    private void OnIconChanged(AvaloniaPropertyChangedEventArgs e)
    {
        PseudoClasses.Set(":icon", e.NewValue != null);
    }
}
