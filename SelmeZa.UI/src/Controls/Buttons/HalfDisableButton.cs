/*
 * Replaces Button's boolean enabled flag with a three-state DisableType. HalfDisabled and Disabled
 * both turn off the inherited IsEnabled, and only HalfDisabled also sets the :halfDisabled
 * pseudo-class so styles can tell the two apart. Changes arrive through a subscription to the
 * property's class-wide Changed stream. That subscription is made in the constructor, dropped on
 * detach and made again on attach.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Controls.Buttons;

public class HalfDisableButton : Button
{
	public static readonly StyledProperty<DisableType>
		IsEnabledProperty = AvaloniaProperty.Register<InputElement, DisableType>(nameof(IsEnabled),
			DisableType.Enabled);

	private IDisposable __IsEnablePropertyDisposable;

	public HalfDisableButton() : base()
	{
		__IsEnablePropertyDisposable = IsEnabledProperty.Changed.Subscribe(OnEnabledPropertyChanged);
	}

	private void OnEnabledPropertyChanged(AvaloniaPropertyChangedEventArgs<DisableType> obj)
	{
		// The Changed stream reports changes from every instance, so changes belonging to other
		// buttons are ignored.
		if (!ReferenceEquals(obj.Sender, this))
			return;
		ApplyDisableType(obj.NewValue.Value);
	}

	private void ApplyDisableType(DisableType disableType)
	{
		PseudoClasses.Set(":halfDisabled", disableType == DisableType.HalfDisabled);
		base.IsEnabled = disableType != DisableType.HalfDisabled && disableType != DisableType.Disabled;
	}

	public new DisableType IsEnabled
	{
		get => GetValue(IsEnabledProperty);
		set => SetValue(IsEnabledProperty, value);
	}

	protected override Type StyleKeyOverride => typeof(Button);

	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		if (__IsEnablePropertyDisposable == null)
		{
			__IsEnablePropertyDisposable = IsEnabledProperty.Changed.Subscribe(OnEnabledPropertyChanged);
			// Reapplies the current value, because changes made while the button was detached were
			// not observed.
			ApplyDisableType(IsEnabled);
		}
	}

	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);
		__IsEnablePropertyDisposable?.Dispose();
		__IsEnablePropertyDisposable = null;
	}
}
