/*
 * Builds the Avalonia controls and data templates for the drive screenshot view in code: SMART and
 * NVMe attribute cells, summary rows, an items panel, a three-column grid and two pieces for
 * control templates. Data templates create new controls for each item and bind item properties by
 * name. Converters are looked up with FindResource when a builder runs, so those resources must
 * already be reachable from this view by then.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.UI.Controls;
using Path = Avalonia.Controls.Shapes.Path;

namespace SelmeZa.UI.Views.DriveScreenshot;

public partial class DriveScreenshotView : UserControl
{
    private Control BuildSmartAttributeNameCell()
    {
        // A transparent background, unlike a null one, makes the whole panel hit-testable, so the
        // tooltip also shows over its empty space.
        var panel = new DockPanel { Background = Brushes.Transparent };
        // A binding with no path passes the whole data context item to the converter. If the
        // resource is missing, the cast yields null and the binding runs without a converter.
        panel.Bind(ToolTip.TipProperty, new Binding
        {
            Converter = this.FindResource("SmartAttributeDescriptionConverter") as IValueConverter
        });

        var icon = new Viewbox { Margin = new Thickness(0, 0, 6, 0) };
        icon.Classes.Add("smartWarningIcon");
        // The icon is added before the name because a DockPanel gives the remaining space to its
        // last child. Swapping the order would stretch the icon instead of the text.
        DockPanel.SetDock(icon, Dock.Left);
        icon.Bind(Visual.IsVisibleProperty, new Binding("IsWarning"));

        var canvas = new Canvas { Width = 22, Height = 20 };
        var path = new Path { Data = Geometry.Parse("M12 3L2 21h20L12 3z M12 10v5 M12 18v0.5") };
        Canvas.SetLeft(path, -1);
        Canvas.SetTop(path, -2);
        canvas.Children.Add(path);
        icon.Child = canvas;
        panel.Children.Add(icon);

        var name = new Text { TextWrapping = TextWrapping.Wrap };
        name.Classes.Add("smartCell");
        name.Classes.Add("name");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        panel.Children.Add(name);

        return panel;
    }

    private IDataTemplate BuildNvmeAttributeValueTemplate()
    {
        return new FuncDataTemplate<NvmeSmartAttributeInfo>((_, _) =>
        {
            var value = new Text { TextWrapping = TextWrapping.Wrap };
            value.Classes.Add("smartCell");
            value.Classes.Add("primary");
            value.Classes.Add("value");
            // Adds the warning class while IsWarning is true and removes it when false, so styles
            // can recolor the value.
            value.BindClass("warning", new Binding("IsWarning"), null);
            value.Bind(TextBlock.TextProperty, new Binding("FormattedValue")
            {
                Converter = this.FindResource("TemperatureTextConverter") as IValueConverter
            });
            return value;
        });
    }

    private IDataTemplate BuildSummaryRowTemplate()
    {
        return new FuncDataTemplate<SmartSummaryRow>((_, _) =>
        {
            var panel = new DockPanel { Background = Brushes.Transparent };
            panel.Bind(ToolTip.TipProperty, new Binding("Description"));

            var value = new Text { Margin = new Thickness(12, 0, 0, 0) };
            value.Classes.Add("smartValue");
            value.BindClass("warning", new Binding("IsWarning"), null);
            // This is docked right and added first, so the label added last takes the remaining
            // width and wraps within it.
            DockPanel.SetDock(value, Dock.Right);
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            panel.Children.Add(value);

            var label = new Text();
            label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryTextColor"));
            label.Bind(TextBlock.TextProperty, new Binding("Name"));
            label.TextWrapping = TextWrapping.Wrap;
            panel.Children.Add(label);

            return panel;
        });
    }

    private static ITemplate<Panel?> BuildSpacedItemsPanel()
    {
        // Each use of the template creates a new StackPanel, so every items control gets its own
        // panel with 8 units between items.
        return new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });
    }

    private static Control BuildCenteredContentBorder()
    {
        var border = new Border();
        // TemplateBindings resolve only inside a control template, so this builder and the next
        // one must be used as template content of a templated control.
        border.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

        var presenter = new ContentPresenter
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        // Foreground is set through the inheritable TextBlock property so that plain text content
        // takes the templated control's foreground.
        presenter.Bind(TextBlock.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        border.Child = presenter;

        return border;
    }

    private static Control BuildTemplatedContentPresenter()
    {
        var presenter = new ContentPresenter();
        presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        return presenter;
    }

    private static Panel BuildThreeColumnGrid()
    {
        // Items fill rows of three from left to right. With seven items, the grid makes three
        // rows, the last holding one item, with rows 12 units apart.
        return new UniformGrid { Columns = 3, RowSpacing = 12 };
    }
}
