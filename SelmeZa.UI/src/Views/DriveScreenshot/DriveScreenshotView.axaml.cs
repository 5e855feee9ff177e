/*
 * Holds the drive screenshot card view. The constructor puts converters and code-built cell data
 * templates into the control's resources before the XAML loads, so the XAML can find them by key.
 * The Copy and Save handlers render the card to a bitmap at its on-screen size and pass it to the
 * view model's page. The SMART cell templates bind to SmartAttributeInfo rows and mark warnings
 * with a style class or an icon.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Converters;
using Path = Avalonia.Controls.Shapes.Path;

namespace SelmeZa.UI.Views.DriveScreenshot;

public partial class DriveScreenshotView : UserControl
{
    public DriveScreenshotView()
    {
        AddConverterResources(Resources);
        Resources["SummaryRowTemplate"] = BuildSummaryRowTemplate();
        Resources["SmartIdCellTemplate"] = CreateSmartIdCellTemplate();
        Resources["SmartNameCellTemplate"] = CreateSmartNameCellTemplate((IValueConverter)Resources["SmartAttributeDescriptionConverter"]!);
        Resources["SmartValueCellTemplate"] = CreateSmartValueCellTemplate();
        Resources["NvmeNameCellTemplate"] = new FuncDataTemplate<NvmeSmartAttributeInfo>((_, _) => BuildSmartAttributeNameCell());
        Resources["NvmeValueCellTemplate"] = BuildNvmeAttributeValueTemplate();
        // The XAML loads last so that its lookups of the keys above can resolve.
        InitializeComponent();
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    private async void Card_Copy_Click(object? sender, RoutedEventArgs e)
    {
        // The copied notice appears only when CopyScreenshot reports success.
        if (DataContext is DriveScreenshotViewModel vm)
            if (await vm.Page.CopyScreenshot(RenderCard(), TopLevel.GetTopLevel(this)))
                await vm.ShowCopiedNotice();
    }

    private async void Card_Save_Click(object? sender, RoutedEventArgs e)
    {
        // The bitmap is disposed once the save call completes.
        if (DataContext is DriveScreenshotViewModel vm)
            using (var bitmap = RenderCard())
                await vm.Page.SaveScreenshot(bitmap, TopLevel.GetTopLevel(this));
    }

    /// <summary>The card as it is drawn on screen, at its own size.</summary>
    private RenderTargetBitmap RenderCard()
    {
        // If no control is named "Card", the whole view is rendered instead.
        var card = this.FindControl<Control>("Card") ?? this;
        // Bounds are cut to whole pixels and held at a minimum of 1, so a view that has not been
        // laid out still gives a valid bitmap. For example, a card 120.7 wide becomes 120 pixels.
        var bitmap = new RenderTargetBitmap(new PixelSize(Math.Max(1, (int)card.Bounds.Width), Math.Max(1, (int)card.Bounds.Height)));
        bitmap.Render(card);
        return bitmap;
    }

    private static void AddConverterResources(IResourceDictionary resources)
    {
        resources["MathConverter"] = new MathConverter();
        resources["SmartRowBackgroundConverter"] = new SmartRowBackgroundConverter();
        resources["SmartAttributeDescriptionConverter"] = new SmartAttributeDescriptionConverter();
        resources["TemperatureTextConverter"] = new TemperatureTextConverter();
    }

    private static IDataTemplate CreateSmartNameCellTemplate(IValueConverter descriptionConverter) =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
        {
            var panel = new DockPanel { Background = Brushes.Transparent };
            // A binding with no path hands the whole row to the converter. The transparent
            // background makes the full panel hit-testable, so the tooltip shows over its gaps
            // too.
            panel.Bind(ToolTip.TipProperty, new Binding { Converter = descriptionConverter });

            var icon = new Viewbox { Margin = new Thickness(0, 0, 6, 0) };
            icon.Classes.Add("smartWarningIcon");
            DockPanel.SetDock(icon, Dock.Left);
            icon.Bind(Visual.IsVisibleProperty, new Binding { Converter = AtaSmartConverters.HasWarning });

            var canvas = new Canvas { Width = 22, Height = 20 };
            // The path draws a triangle with a stroke and dot. The offsets below shift it up and
            // left inside the 22×20 canvas.
            var path = new Path { Data = Geometry.Parse("M12 3L2 21h20L12 3z M12 10v5 M12 18v0.5") };
            Canvas.SetLeft(path, -1);
            Canvas.SetTop(path, -2);
            canvas.Children.Add(path);
            icon.Child = canvas;
            panel.Children.Add(icon);

            var name = new Text { TextWrapping = TextWrapping.Wrap };
            name.Classes.Add("smartCell");
            name.Classes.Add("name");
            name.Bind(TextBlock.TextProperty, new Binding(nameof(SmartAttributeInfo.Name)));
            panel.Children.Add(name);

            return panel;
        });

    private static IDataTemplate CreateSmartIdCellTemplate() =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
        {
            var text = new Text();
            text.Classes.Add("smartCell");
            // The "warning" class follows the row's IsWarning property.
            StyledElementExtensions.BindClass(text, "warning", new Binding(nameof(SmartAttributeInfo.IsWarning)), null);
            text.Bind(TextBlock.TextProperty, new Binding(nameof(SmartAttributeInfo.Id)));
            return text;
        });

    private static IDataTemplate CreateSmartValueCellTemplate() =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
        {
            var text = new Text { TextWrapping = TextWrapping.Wrap };
            text.Classes.Add("smartCell");
            text.Classes.Add("primary");
            text.Classes.Add("value");
            // Unlike the Id cell, the "warning" class here comes from the HasWarning converter
            // applied to the whole row. The text also shows the converter's decoded value, not a
            // raw property.
            StyledElementExtensions.BindClass(text, "warning", new Binding { Converter = AtaSmartConverters.HasWarning }, null);
            text.Bind(TextBlock.TextProperty, new Binding { Converter = AtaSmartConverters.DecodedValue });
            return text;
        });
}
