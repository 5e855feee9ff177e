/*
 * Builds the theme's colours in code. A table pairs each resource key with a dark and a light
 * value, and SetColors writes one side of that table into a dictionary merged into the theme's
 * resources. SwitchTheme reapplies the table on the most recently constructed instance and sets
 * the application's requested variant. The constructor loads the XAML part first, then adds the
 * colour dictionary and starts with the dark set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Styles.Theme;

/// <summary>
/// The app's look: Fluent with the dark or light colour set and the shared sizes. The colour keys
/// hold Colors (brush properties take them as solid brushes); SwitchTheme swaps the set.
/// </summary>
public partial class MoonAvaloniaTheme : global::Avalonia.Styling.Styles
{
    /// <summary>
    /// Each value goes through Color.FromUInt32, which reads it as ARGB with alpha in the top byte.
    /// </summary>
    private static readonly (string Key, uint Dark, uint Light)[] ColorKeys =
    [
        ("BackgroundColor", 0xFF121316, 0xFFF4F5F8),
        ("SurfaceColor", 0xFF1B1C22, 0xFFFFFFFF),
        ("UpperSurfaceColor", 0xFF25262D, 0xFFF0F1F5),
        ("PrimaryTextColor", 0xFFF2F2F5, 0xFF15161A),
        ("SecondaryTextColor", 0xFFA3A5B0, 0xFF4B4E5A),
        ("TertiaryTextColor", 0xFF7C7F8C, 0xFF6E7180),
        ("MutedTextColor", 0xFF5E616D, 0xFF9A9DA8),
        ("LabelTextColor", 0xFFC9CAD2, 0xFF33353D),
        ("AccentColor", 0xFF6C63FF, 0xFF4E46B4),
        ("AccentTextColor", 0xFFFFFFFF, 0xFFFFFFFF),
        ("SemiTransparentAccentColor", 0x336C63FF, 0x334E46B4),
        ("ErrorColor", 0xFFE5484D, 0xFFCD2B31),
        ("WarningColor", 0xFFF5A524, 0xFFC27C0E),
        ("SuccessColor", 0xFF30A46C, 0xFF18794E),
        ("PausedProcessColor", 0xFFF5A524, 0xFFC27C0E),
        ("SeparatorColor", 0xFF2E3038, 0xFFDDDFE5),
        ("SeparatorGradientColor", 0xFF3A3C46, 0xFFC9CBD3),
        ("SeparatorGradientTransparentColor", 0x003A3C46, 0x00C9CBD3),
        ("HoverColor", 0xFF2A2B33, 0xFFE8E9EF),
        ("HoverColor2", 0xFF30313A, 0xFFE1E2E9),
        ("InputBorderColor", 0xFF3A3C46, 0xFFC9CBD3),
        ("ProgressBarBackgroundColor", 0xFF2A2B33, 0xFFE1E2E9),
        ("DeviceSourceColor", 0xFF6C63FF, 0xFF4E46B4),
        ("DeviceTargetColor", 0xFF30A46C, 0xFF18794E),
        ("DeviceBoxIconColor", 0xFF2E3038, 0xFFE1E2E9),
        ("DeviceBoxIconTextColor", 0xFFC9CAD2, 0xFF33353D),
        ("DrivePageAccentColor", 0xFF6C63FF, 0xFF4E46B4),
        ("DrivePageBorderSubtleColor", 0xFF2E3038, 0xFFDDDFE5),
        ("DrivePageCardColor", 0xFF1F2026, 0xFFFFFFFF),
        ("DrivePageChipFillColor", 0xFF2A2B33, 0xFFE8E9EF),
        ("DrivePageOnSecondAccentColor", 0xFFFFFFFF, 0xFFFFFFFF),
        ("DrivePageTextNameColor", 0xFFF2F2F5, 0xFF15161A),
        ("TransparentFocusBackgroundColor", 0x14FFFFFF, 0x14000000),
        ("Inverted.text.color.lowEmphasis", 0x99000000, 0x99FFFFFF),
        ("SurfaceBorderBrush", 0xFF2A2B33, 0xFFDDDFE5),
        ("CapacityLimitBorderBrush", 0xFFF5A524, 0xFFC27C0E),
        ("TransparentClickableBrush", 0x00000000, 0x00000000),
    ];

    /// <summary>
    /// Rewritten in place on each switch; because it is merged into Resources, dynamic resource
    /// lookups see the changed entries.
    /// </summary>
    private readonly ResourceDictionary __Colors = new();

    /// <summary>
    /// Set by each constructor, so it points at the latest theme. Before any exists, SwitchTheme
    /// only sets the application variant and clears the SVG cache.
    /// </summary>
    public static MoonAvaloniaTheme? Current { get; private set; }

    public MoonAvaloniaTheme()
    {
        AvaloniaXamlLoader.Load(this);
        Resources.MergedDictionaries.Add(__Colors);
        // Falls back to a fixed label when the resource has no entry.
        Resources["FeedbackButtonText"] = StringConstants.ResourceManager.GetString("Sidebar_LeaveFeedback") ?? "Feedback";
        SetColors(ThemeVariant.Dark);
        Current = this;
    }

    /// <summary>
    /// Applies the dark or the light colour set and the matching Fluent variant.
    /// </summary>
    public static void SwitchTheme(ThemeVariant themeVariant)
    {
        Current?.SetColors(themeVariant);
        if (Application.Current != null)
            Application.Current.RequestedThemeVariant = themeVariant;
        SvgLoader.InvalidateCache();
    }

    private void SetColors(ThemeVariant themeVariant)
    {
        // Any variant other than Light, Default included, takes the dark values.
        bool isLight = themeVariant == ThemeVariant.Light;
        foreach (var (key, dark, light) in ColorKeys)
        {
            var color = Color.FromUInt32(isLight ? light : dark);
            // Keys ending in Brush get a SolidColorBrush instead of a Color, so those resources
            // work where only a brush is accepted.
            __Colors[key] = key.EndsWith("Brush") ? new SolidColorBrush(color) : color;
        }
    }
}
