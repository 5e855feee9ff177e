/*
 * Sets the tooltip of the attached control from three properties, recomputing it on attach and
 * whenever any of them changes. A non-blank ToolTipOverride takes precedence. Otherwise, when
 * SaveRange is true, the tip is the string Str.Get returns for DefaultToolTipKey; when it is
 * false, the tip is unset so none shows.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using SelmeZa.Common;
using SelmeZa.Common.Properties;

namespace SelmeZa.UI.Behaviors;

public class OptionsButtonToolTipBehavior : Behavior<Control>
{
    public bool SaveRange
    {
        get => GetValue(SaveRangeProperty);
        set => SetValue(SaveRangeProperty, value);
    }

    public string ToolTipOverride
    {
        get => GetValue(ToolTipOverrideProperty);
        set => SetValue(ToolTipOverrideProperty, value);
    }

    public string DefaultToolTipKey
    {
        get => GetValue(DefaultToolTipKeyProperty);
        set => SetValue(DefaultToolTipKeyProperty, value);
    }

    public static readonly StyledProperty<bool> SaveRangeProperty =
        AvaloniaProperty.Register<OptionsButtonToolTipBehavior, bool>(
            nameof(SaveRange),
            false);

    public static readonly StyledProperty<string> ToolTipOverrideProperty =
        AvaloniaProperty.Register<OptionsButtonToolTipBehavior, string>(
            nameof(ToolTipOverride),
            null!);

    /// <summary>
    /// The default is the name of a StringConstants member, used as a lookup key for Str.Get rather
    /// than as display text.
    /// </summary>
    public static readonly StyledProperty<string> DefaultToolTipKeyProperty =
        AvaloniaProperty.Register<OptionsButtonToolTipBehavior, string>(
            nameof(DefaultToolTipKey),
            nameof(StringConstants.Options_SaveRange_ToolTip));

    protected override void OnAttached()
    {
        base.OnAttached();

        UpdateToolTip();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Other property changes are ignored so unrelated updates do not recompute the tip.
        if (change.Property == SaveRangeProperty ||
            change.Property == ToolTipOverrideProperty ||
            change.Property == DefaultToolTipKeyProperty)
        {
            UpdateToolTip();
        }
    }

    void UpdateToolTip()
    {
        // Property changes can arrive before attach, when there is no control to update yet.
        if (AssociatedObject == null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(ToolTipOverride))
        {
            ToolTip.SetTip(AssociatedObject, ToolTipOverride);
        }
        else if (SaveRange)
        {
            ToolTip.SetTip(AssociatedObject, Str.Get(DefaultToolTipKey));
        }
        else
        {
            // UnsetValue removes the tip instead of leaving an old one in place.
            ToolTip.SetTip(AssociatedObject, AvaloniaProperty.UnsetValue);
        }
    }
}
