/*
 * Code-behind for a drive details page. Two click handlers pass a report format to SaveReport,
 * which hands it and the view's top-level window to the DrivePageViewModel in the DataContext. The
 * remaining helpers build visuals in code: a fading separator brush whose colors follow theme
 * resources, item templates for health counters and capabilities, and a three-column panel. Each
 * column's template looks up resources when the column is built.
 */
using System;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using SelmeZa.BL.DriveDetails;
using SelmeZa.BL.DriveReports;
using SelmeZa.Common;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views
{
    public partial class DrivePageView : ViewBase
    {
        private void OnSaveTxt(object? sender, RoutedEventArgs e)
        {
            SaveReport(DriveReportFormat.Text);
        }

        private void OnSaveJson(object? sender, RoutedEventArgs e)
        {
            SaveReport(DriveReportFormat.Json);
        }

        /// <summary>
        /// Nothing is saved unless the DataContext is a DrivePageViewModel. Because this is async
        /// void, the click handlers return before the save finishes, and an exception from the
        /// awaited call is not passed back to them.
        /// </summary>
        private async void SaveReport(DriveReportFormat format)
        {
            if (DataContext is DrivePageViewModel vm)
                await vm.SaveReport(format, TopLevel.GetTopLevel(this));
        }

        private static LinearGradientBrush CreateSeparatorBrush()
        {
            // Relative points (0.5, 0) to (0.5, 1) run the gradient from top to bottom, whatever
            // the element's size.
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative)
            };
            // Stops at 0, 0.5 and 1 make the line transparent at both ends and solid in the
            // middle, so the separator fades in and out.
            brush.GradientStops.Add(CreateGradientStop(0, "SeparatorGradientTransparentColor"));
            brush.GradientStops.Add(CreateGradientStop(0.5, "SeparatorGradientColor"));
            brush.GradientStops.Add(CreateGradientStop(1, "SeparatorGradientTransparentColor"));
            return brush;
        }

        private static GradientStop CreateGradientStop(double offset, string colorKey)
        {
            var stop = new GradientStop { Offset = offset };
            // Binding through a dynamic resource lets the color follow resource changes, such as a
            // theme switch.
            stop.Bind(GradientStop.ColorProperty, new DynamicResourceExtension(colorKey));
            return stop;
        }

        private static IDataTemplate CreateHealthCounterTemplate()
        {
            return new FuncDataTemplate<HealthCounterView>((_, _) =>
            {
                var panel = new DockPanel { Margin = new Thickness(0, 0, 24, 6) };
                panel.Bind(ToolTip.TipProperty, new Binding("Description"));

                var value = new Text { Margin = new Thickness(12, 0, 0, 0) };
                value.Classes.Add("counterValue");
                // IsWarning toggles the "warning" class so that styles can restyle the value.
                value.BindClass("warning", new Binding("IsWarning"), null!);
                // The value is docked right before the name is added. DockPanel's last child fills
                // the remaining space, so a long name is cut with an ellipsis while the value
                // keeps its width.
                DockPanel.SetDock(value, Dock.Right);
                value.Bind(TextBlock.TextProperty, new Binding("Value"));
                panel.Children.Add(value);

                var name = new Text();
                name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryTextColor"));
                name.Bind(TextBlock.TextProperty, new Binding("Name"));
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                panel.Children.Add(name);

                return panel;
            });
        }

        private static IDataTemplate CreateCapabilityTemplate()
        {
            return new FuncDataTemplate<CapabilityView>((_, _) =>
            {
                var panel = new DockPanel { Margin = new Thickness(0, 0, 24, 6) };
                panel.Bind(ToolTip.TipProperty, new Binding("Description"));

                var value = new Text { Margin = new Thickness(12, 0, 0, 0) };
                value.Classes.Add("capabilityValue");
                // The "!IsSupported" path negates the bound value, so "unsupported" applies when
                // IsSupported is false.
                value.BindClass("unsupported", new Binding("!IsSupported"), null!);
                value.BindClass("warning", new Binding("IsWarning"), null!);
                DockPanel.SetDock(value, Dock.Right);
                value.Bind(TextBlock.TextProperty, new Binding("Value"));
                value.TextAlignment = TextAlignment.Right;
                panel.Children.Add(value);

                var name = new Text();
                name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryTextColor"));
                name.Bind(TextBlock.TextProperty, new Binding("Name"));
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                panel.Children.Add(name);

                return panel;
            });
        }

        private static ITemplate<Panel?> CreateCounterColumnsPanel()
        {
            // Items fill the three cells of each row in turn. For example, seven items take three
            // rows.
            return new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 3 });
        }

        private IDataTemplate CreateCounterColumnTemplate()
        {
            return new FuncDataTemplate<object>((_, _) =>
            {
                var column = new ItemsControl();
                // The margin is set only when the resource exists and is a Thickness; otherwise
                // the default stays.
                if (this.FindResource("CardColumnMargin") is Thickness margin)
                    column.Margin = margin;
                column.ItemTemplate = this.FindResource("HealthCounterTemplate") as IDataTemplate;
                // A binding with no path binds to the item itself, so each column item must be a
                // collection of counters.
                column.Bind(ItemsControl.ItemsSourceProperty, new Binding());
                return column;
            });
        }
    }
}
