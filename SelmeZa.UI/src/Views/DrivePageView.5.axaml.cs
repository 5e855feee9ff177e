/*
 * Builds the cell and group controls for the drive page's item templates. Each cell is a Text
 * control bound by name to a property of the row's data context, and its style classes set how it
 * looks. Some cells also toggle a "warning" class from HasWarning. Build_44 builds a history day
 * group: a heading and a list of snapshots, with each snapshot row made by Build_45.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;

namespace SelmeZa.UI.Views
{
    public partial class DrivePageView : ViewBase
    {
        private partial class XamlClosure_64
        {
            /// <summary>
            /// The serviceProvider argument is unused; the cell takes its DriveName text from
            /// whatever data context the template assigns.
            /// </summary>
            public static object Build_38(IServiceProvider serviceProvider)
            {
                var text = new Text();
                text.Classes.Add("smartCell");
                text.Classes.Add("primary");
                text.Bind(TextBlock.TextProperty, new Binding("DriveName"));
                return text;
            }

            public static object Build_39(IServiceProvider serviceProvider)
            {
                var text = new Text();
                text.Classes.Add("smartCell");
                text.Classes.Add("primary");
                // BindClass adds "warning" while HasWarning is true and removes it when false, so
                // the volume label and the free-space cell change style together.
                text.BindClass("warning", new Binding("HasWarning"), null);
                text.Bind(TextBlock.TextProperty, new Binding("VolumeLabel"));
                return text;
            }

            public static object Build_40(IServiceProvider serviceProvider)
            {
                var text = new Text();
                // Size cells are right-aligned, unlike the name and label cells.
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.Classes.Add("smartCell");
                text.Bind(TextBlock.TextProperty, new Binding("TotalSizeText"));
                return text;
            }

            public static object Build_41(IServiceProvider serviceProvider)
            {
                var text = new Text();
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.Classes.Add("smartCell");
                text.Bind(TextBlock.TextProperty, new Binding("UsedSizeText"));
                return text;
            }

            public static object Build_42(IServiceProvider serviceProvider)
            {
                var text = new Text();
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.Classes.Add("smartCell");
                text.Classes.Add("primary");
                text.BindClass("warning", new Binding("HasWarning"), null);
                text.Bind(TextBlock.TextProperty, new Binding("FreeSpaceText"));
                return text;
            }

            public static object Build_43(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                // Spacing of 16 is set at Template priority, so a local value set on the panel
                // later still takes precedence.
                panel.SetValue(StackPanel.SpacingProperty, 16.0, BindingPriority.Template);
                return panel;
            }

            public static object Build_44(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();

                var dayText = new Text();
                dayText.Classes.Add("historyDay");
                dayText.Bind(TextBlock.TextProperty, new Binding("DayText"));
                panel.Children.Add(dayText);

                var snapshots = new ItemsControl();
                panel.Children.Add(snapshots);
                // Snapshots is resolved against the day item's data context, the same one that
                // supplies DayText.
                snapshots.Bind(ItemsControl.ItemsSourceProperty, new Binding("Snapshots"));
                // The template only matches HistorySnapshotRowViewModel items. The lambda ignores
                // the item and passes the captured serviceProvider on to Build_45 for each row.
                snapshots.ItemTemplate = new FuncDataTemplate<HistorySnapshotRowViewModel>(
                    (_, _) => (Control)Build_45(serviceProvider));

                return panel;
            }
        }
    }
}
