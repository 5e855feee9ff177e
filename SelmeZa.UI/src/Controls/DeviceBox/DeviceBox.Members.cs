/*
 * Gives the drive tile its styled properties, routed events and a look built in code. The drive
 * name and size with serial sit on the left, and an ATA unlock button and a coloured note sit on
 * the right. Property changes drive the visuals. Selection raises IsSelectedChanged, and any lock
 * state other than Unlocked marks the tile in use. Each selection or availability flag repaints
 * border, background and opacity through UpdateLook. The bool constructor chains to the
 * parameterless one, which builds the visuals.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using SelmeZa.Common;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Controls.Flyout;

namespace SelmeZa.UI.Controls.DeviceBox;

public partial class DeviceBox
{
    /// <summary>
    /// Nullable with default false. Toggle treats null like false, so a null tile becomes selected.
    /// </summary>
    public static readonly StyledProperty<bool?> IsSelectedProperty =
        AvaloniaProperty.Register<DeviceBox, bool?>(nameof(IsSelected), false);
    public static readonly StyledProperty<bool> IsDisabledProperty =
        AvaloniaProperty.Register<DeviceBox, bool>(nameof(IsDisabled));
    public static readonly StyledProperty<bool> IsManuallyDisabledProperty =
        AvaloniaProperty.Register<DeviceBox, bool>(nameof(IsManuallyDisabled));
    public static readonly StyledProperty<bool> IsInUseProperty =
        AvaloniaProperty.Register<DeviceBox, bool>(nameof(IsInUse));
    public static readonly StyledProperty<bool> IsAtaLockedProperty =
        AvaloniaProperty.Register<DeviceBox, bool>(nameof(IsAtaLocked));
    public static readonly StyledProperty<LockState> LockStateProperty =
        AvaloniaProperty.Register<DeviceBox, LockState>(nameof(LockState));
    public static readonly StyledProperty<string> SpecialInformationProperty =
        AvaloniaProperty.Register<DeviceBox, string>(nameof(SpecialInformation));
    public static readonly StyledProperty<IBrush> SpecialInformationColorProperty =
        AvaloniaProperty.Register<DeviceBox, IBrush>(nameof(SpecialInformationColor));
    public static readonly StyledProperty<object> TooltipContentProperty =
        AvaloniaProperty.Register<DeviceBox, object>(nameof(TooltipContent));

    /// <summary>
    /// Direct routing: only handlers attached to this tile hear these events, and they do not
    /// bubble up to the screen.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> IsSelectedChangedEvent =
        RoutedEvent.Register<DeviceBox, RoutedEventArgs>(nameof(IsSelectedChanged), RoutingStrategies.Direct);
    public static readonly RoutedEvent<RoutedEventArgs> UnlockClickEvent =
        RoutedEvent.Register<DeviceBox, RoutedEventArgs>(nameof(UnlockClick), RoutingStrategies.Direct);

    /// <summary>
    /// True unless the bool constructor passes false. It is readonly, so it stays fixed for the
    /// life of the tile.
    /// </summary>
    private readonly bool __IsChangeable = true;
    private readonly Border __Border = new() { Padding = new Thickness(12, 8), MinWidth = 260, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(2) };
    private readonly TextBlock __Name = new() { FontWeight = FontWeight.SemiBold };
    private readonly TextBlock __Details = new() { Opacity = 0.7 };
    private readonly TextBlock __Special = new() { FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Right };
    /// <summary>
    /// UpdateLook keeps it visible only while IsAtaLocked is true.
    /// </summary>
    private readonly Button __UnlockButton = new() { IsVisible = false, Content = "ATA" };
    private DeviceInfo __DeviceInfo;

    public DeviceBox()
    {
        var row = new DockPanel();
        DockPanel.SetDock(__Special, Dock.Right);
        DockPanel.SetDock(__UnlockButton, Dock.Right);
        row.Children.Add(__Special);
        row.Children.Add(__UnlockButton);
        row.Children.Add(new StackPanel { Children = { __Name, __Details } });
        __Border.Child = row;
        // The inner button's click is raised again as the tile's own UnlockClick, with the tile as
        // its source.
        __UnlockButton.Click += (_, _) => RaiseEvent(new RoutedEventArgs(UnlockClickEvent, this));
        Content = __Border;
        Cursor = new Cursor(StandardCursorType.Hand);
        // Paints the unselected look once, since no property has changed yet.
        UpdateLook();
    }

    public DeviceBox(bool isChangeable) : this()
    {
        // Assigned after the chained constructor has run, so it takes effect through
        // IsUnselectable and on the next UpdateLook.
        __IsChangeable = isChangeable;
    }

    public DeviceInfo DeviceInfo
    {
        get => __DeviceInfo;
        set
        {
            __DeviceInfo = value;
            // A null DeviceInfo clears both texts. The control's own Name takes the drive's system
            // id.
            __Name.Text = value?.GetDeviceName();
            // Size with one decimal, two spaces, then the serial.
            __Details.Text = value is null ? null : $"{value.SizeInBytes.ByteSizeToString(1)}  {value.Serial}";
            Name = value?.SystemId;
        }
    }

    public bool? IsSelected { get => GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
    public bool IsDisabled { get => GetValue(IsDisabledProperty); set => SetValue(IsDisabledProperty, value); }
    public bool IsManuallyDisabled { get => GetValue(IsManuallyDisabledProperty); set => SetValue(IsManuallyDisabledProperty, value); }
    public bool IsInUse { get => GetValue(IsInUseProperty); set => SetValue(IsInUseProperty, value); }
    public bool IsAtaLocked { get => GetValue(IsAtaLockedProperty); set => SetValue(IsAtaLockedProperty, value); }
    public LockState LockState { get => GetValue(LockStateProperty); set => SetValue(LockStateProperty, value); }
    public string SpecialInformation { get => GetValue(SpecialInformationProperty); set => SetValue(SpecialInformationProperty, value); }
    public IBrush SpecialInformationColor { get => GetValue(SpecialInformationColorProperty); set => SetValue(SpecialInformationColorProperty, value); }
    public object TooltipContent { get => GetValue(TooltipContentProperty); set => SetValue(TooltipContentProperty, value); }

    public DeviceBoxIconState IconState { get; set; }
    public DeviceSelection DeviceSelection { get; set; }
    public CustomFlyout DeviceFlyout { get; set; }

    /// <summary>
    /// A tile that is disabled, restricted, in use or ATA locked cannot be chosen.
    /// </summary>
    public bool IsUnselectable => !__IsChangeable || IsDisabled || IsManuallyDisabled || IsInUse || IsAtaLocked;

    public event EventHandler<RoutedEventArgs> IsSelectedChanged
    {
        add => AddHandler(IsSelectedChangedEvent, value);
        remove => RemoveHandler(IsSelectedChangedEvent, value);
    }

    public event EventHandler<RoutedEventArgs> UnlockClick
    {
        add => AddHandler(UnlockClickEvent, value);
        remove => RemoveHandler(UnlockClickEvent, value);
    }

    /// <summary>
    /// null and false both become true, and only true becomes false.
    /// </summary>
    public void Toggle() => IsSelected = IsSelected != true;

    /// <summary>
    /// Clearing the flag hides the unlock button and, through UpdateLook, can bring back full
    /// opacity.
    /// </summary>
    public void FadeOutAtaLock() => IsAtaLocked = false;

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == IsSelectedProperty)
        {
            // Raised on every change of IsSelected, whether from a click, from code or from a
            // binding.
            RaiseEvent(new RoutedEventArgs(IsSelectedChangedEvent, this));
        }
        else if (change.Property == LockStateProperty)
        {
            // Any lock state other than Unlocked counts as in use. That change comes back through
            // this method, reruns UpdateLook and makes the tile unselectable.
            IsInUse = LockState != LockState.Unlocked;
        }
        else if (change.Property == TooltipContentProperty)
        {
            ToolTip.SetTip(this, TooltipContent);
        }
        else if (change.Property == SpecialInformationProperty || change.Property == SpecialInformationColorProperty)
        {
            __Special.Text = SpecialInformation;
            // A null colour keeps the previous foreground instead of clearing it.
            if (SpecialInformationColor is not null) __Special.Foreground = SpecialInformationColor;
        }

        // DeviceSelection is a plain property outside this list, so the border colour reads its
        // value at the next repaint.
        if (change.Property == IsSelectedProperty || change.Property == IsDisabledProperty || change.Property == IsManuallyDisabledProperty
            || change.Property == IsInUseProperty || change.Property == IsAtaLockedProperty)
        {
            UpdateLook();
        }
    }

    private void UpdateLook()
    {
        __UnlockButton.IsVisible = IsAtaLocked;
        // A selected target tile gets an orange border, any other selected tile blue, and an
        // unselected tile gray.
        __Border.BorderBrush = IsSelected == true
            ? (DeviceSelection == DeviceSelection.Target ? Brushes.Orange : Brushes.DodgerBlue)
            : Brushes.Gray;
        __Border.Background = IsSelected == true ? new SolidColorBrush(Colors.Gray, 0.15) : Brushes.Transparent;
        // For example, an unselected tile that is in use draws at 0.45 opacity. The same tile
        // while selected stays at 1, so a current choice never looks faded.
        Opacity = IsUnselectable && IsSelected != true ? 0.45 : 1;
    }
}
