/*
 * Builds the drive page's data templates in code: a capability list, and the name and value cells
 * for ATA and NVMe SMART attribute rows. Both attribute types share one name cell, which takes the
 * warning-icon binding as a parameter. Resources are looked up with FindResource each time a
 * template builds a control, so changes to those resources apply to new cells.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Humanizer;
using Microsoft.Extensions.Localization;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Converters;
using SelmeZa.UI.Utils;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase
{
    /// <summary>
    /// SVG-style path data, parsed again for each name cell that is built.
    /// </summary>
    private const string WarningIconGeometry = "M12 3L2 21h20L12 3z M12 10v5 M12 18v0.5";

    // Lists the capabilities of the bound collection using the shared row template.
    private IDataTemplate CreateCapabilityListTemplate() =>
        new FuncDataTemplate(_ => true, (_, _) =>
        {
            var itemsControl = new ItemsControl();
            // If the resource is missing or isn't a Thickness, the list keeps its default margin.
            if (this.FindResource("CardColumnMargin") is Thickness margin)
                itemsControl.Margin = margin;
            itemsControl.ItemTemplate = this.FindResource("CapabilityRowTemplate") as IDataTemplate;
            // A path-less Binding binds ItemsSource to the template's own data context, so the
            // bound collection itself becomes the list items.
            itemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding());
            return itemsControl;
        });

    private IDataTemplate CreateSmartNameTemplate() =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
            CreateSmartNameCell(
                new Binding { Converter = AtaSmartConverters.HasWarning },
                new Binding("Name")));

    private IDataTemplate CreateSmartFlaggedValueTemplate() =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
        {
            var text = new Text();
            text.Classes.Add("smartCell");
            // The "warning" class is switched on and off by the attribute's IsWarning flag.
            text.BindClass("warning", new Binding("IsWarning"), null);
            text.Bind(TextBlock.TextProperty, new Binding("Value"));
            return text;
        });

    private IDataTemplate CreateSmartDecodedValueTemplate() =>
        new FuncDataTemplate<SmartAttributeInfo>((_, _) =>
        {
            var text = new Text();
            text.Classes.Add("smartCell");
            text.Classes.Add("primary");
            text.Classes.Add("value");
            // A Binding with no path passes the whole SmartAttributeInfo to the converter, so the
            // converter can use any of its fields.
            text.BindClass("warning", new Binding { Converter = AtaSmartConverters.HasWarning }, null);
            text.Bind(TextBlock.TextProperty, new Binding { Converter = AtaSmartConverters.DecodedValue });
            return text;
        });

    /// <summary>
    /// NVMe attributes bind IsWarning directly, while ATA attributes derive the warning through the
    /// HasWarning converter.
    /// </summary>
    private IDataTemplate CreateNvmeNameTemplate() =>
        new FuncDataTemplate<NvmeSmartAttributeInfo>((_, _) =>
            CreateSmartNameCell(
                new Binding("IsWarning"),
                new Binding("Name")));

    private Control CreateSmartNameCell(Binding warningVisibility, Binding name)
    {
        var panel = new StackPanel
        {
            Background = Brushes.Transparent,
            Orientation = Orientation.Horizontal
        };
        panel.Classes.Add("smartName");
        // The tooltip converter receives the whole attribute item as its input.
        panel.Bind(ToolTip.TipProperty, new Binding
        {
            Converter = this.FindResource("SmartAttributeDescriptionConverter") as IValueConverter
        });

        var icon = new Viewbox();
        icon.Classes.Add("smartWarningIcon");
        // The caller chooses what drives the icon's visibility, so a single cell layout serves
        // both attribute types.
        icon.Bind(Visual.IsVisibleProperty, warningVisibility);

        // The Viewbox scales this fixed 22×20 canvas. The -1 and -2 offsets shift the path's
        // drawing origin inside the canvas.
        var canvas = new Canvas { Width = 22d, Height = 20d };
        var path = new Avalonia.Controls.Shapes.Path { Data = Geometry.Parse(WarningIconGeometry) };
        Canvas.SetLeft(path, -1d);
        Canvas.SetTop(path, -2d);
        canvas.Children.Add(path);
        icon.Child = canvas;
        panel.Children.Add(icon);

        var text = new Text();
        text.Classes.Add("smartCell");
        text.Classes.Add("name");
        text.Bind(TextBlock.TextProperty, name);
        panel.Children.Add(text);

        return panel;
    }
}
