/*
 * Defines a reusable control template that wraps one named Path icon in a Border whose padding and
 * background follow the templated control.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace SelmeZa.UI.Controls.Widgets;

public partial class StatisticsCard : UserControl
{
    private static readonly FuncControlTemplate<TemplatedControl> HintIconTemplate = new((owner, scope) =>
    {
        var border = new Border();
        // TemplateBinding keeps the border's padding and background tied to the owner's values, so
        // later changes on the owner show up here.
        border.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue());
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());

        var icon = new Path
        {
            Name = "PART_Icon"
        };
        border.Child = icon;
        // Registering the icon in the template's name scope lets the owning control find it as
        // PART_Icon.
        scope.Register("PART_Icon", icon);
        // The hintIcon class gives styles a selector for setting the icon's look.
        icon.Classes.Add("hintIcon");

        return border;
    });
}
