/*
 * Registers code-built templates, a panel and a converter in the view's resources, then loads the
 * markup that refers to them by key. Small helpers build spaced stack panels and a themed hint
 * text.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using SelmeZa.UI.Behaviors;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase
{
    public DrivePageView()
    {
        // The code-built templates the layout names through DynamicResource.
        Resources["CapabilityRowTemplate"] = CreateCapabilityTemplate();
        Resources["CapabilityListTemplate"] = CreateCapabilityListTemplate();
        Resources["HealthCounterTemplate"] = CreateHealthCounterTemplate();
        Resources["CounterColumnTemplate"] = CreateCounterColumnTemplate();
        Resources["CounterColumnsPanel"] = CreateCounterColumnsPanel();
        Resources["SmartNameTemplate"] = CreateSmartNameTemplate();
        Resources["SmartFlaggedValueTemplate"] = CreateSmartFlaggedValueTemplate();
        Resources["NvmeNameTemplate"] = CreateNvmeNameTemplate();
        Resources["SmartAttributeDescriptionConverter"] = new Converters.SmartAttributeDescriptionConverter();
        // Called last, so every key set above is already in Resources when the markup loads.
        InitializeComponent();
    }

    private static StackPanel CreateWideSpacedPanel()
    {
        return new StackPanel { Spacing = 4 };
    }

    private static StackPanel CreateNarrowSpacedPanel()
    {
        return new StackPanel { Spacing = 2 };
    }

    private static Text CreateHintText()
    {
        var hint = new Text { TextWrapping = TextWrapping.Wrap };
        // Font size and colour track resource lookups, so the hint follows those resources if they
        // change.
        hint.Bind(TextBlock.FontSizeProperty, hint.GetResourceObservable("TextBoxHintFontSize"));
        hint.Bind(TextBlock.ForegroundProperty, hint.GetResourceObservable("SecondaryTextColor"));
        // An empty Binding binds Text to the DataContext itself, so the hint shows whatever data
        // object it is given.
        hint.Bind(TextBlock.TextProperty, new Binding());
        return hint;
    }
}
