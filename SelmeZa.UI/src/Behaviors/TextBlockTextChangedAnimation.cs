using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;

namespace SelmeZa.UI.Behaviors;

/// <summary>
/// Fades a TextBlock in, optionally also growing it back to full size, each time its Text changes.
/// </summary>
public class TextBlockTextChangedAnimation : Behavior<TextBlock>
{
    public static readonly StyledProperty<TimeSpan> DurationProperty =
        AvaloniaProperty.Register<TextBlockTextChangedAnimation, TimeSpan>(
            nameof(Duration), TimeSpan.FromSeconds(0.2));

    public static readonly StyledProperty<double> MinOpacityProperty =
        AvaloniaProperty.Register<TextBlockTextChangedAnimation, double>(
            nameof(MinOpacity), 0.0);

    public static readonly StyledProperty<bool> DoRescalingProperty =
        AvaloniaProperty.Register<TextBlockTextChangedAnimation, bool>(
            nameof(DoRescaling), false);

    /// <summary>
    /// Gets or sets the duration of the animation.
    /// </summary>
    public TimeSpan Duration
    {
        get => GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    /// <summary>
    /// Gets or sets the minimum opacity when the animation starts.
    /// </summary>
    public double MinOpacity
    {
        get => GetValue(MinOpacityProperty);
        set => SetValue(MinOpacityProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to apply rescaling animation.
    /// </summary>
    public bool DoRescaling
    {
        get => GetValue(DoRescalingProperty);
        set => SetValue(DoRescalingProperty, value);
    }

    /// <summary>
    /// Called after the behavior is attached to the AssociatedObject.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject != null)
        {
            AssociatedObject.PropertyChanged += OnTextPropertyChanged;
            // Replaces any Transitions already set on the TextBlock. Duration and DoRescaling are
            // read only here, so later changes to them have no effect.
            AssociatedObject.Transitions = new Transitions
            {
                new DoubleTransition
                {
                    Property = Visual.OpacityProperty,
                    Duration = Duration,
                }
            };
            
                        if (DoRescaling)
                        {
                            // The scale transition exists only when DoRescaling was true at attach
                            // time.
                            AssociatedObject.Transitions.Add(new TransformOperationsTransition()
                            {
                                Property = Visual.RenderTransformProperty,
                                Duration = Duration,
                            });
                        }
        }
    }

    /// <summary>
    /// Called after the behavior is detached from the AssociatedObject.
    /// </summary>
    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject != null)
        {
            // Transitions stay on the TextBlock after detach; only the text listener is removed.
            AssociatedObject.PropertyChanged -= OnTextPropertyChanged;
        }
    }

    /// <summary>
    /// Fires for every property change, so it filters on TextProperty.
    /// </summary>
    private void OnTextPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == TextBlock.TextProperty && AssociatedObject != null)
        {
            // Start with opacity set to MinOpacity
            AssociatedObject.Opacity = MinOpacity;
            if (DoRescaling)
            {
                // Start scaling at 90% of the normal size
                AssociatedObject.RenderTransform = new ScaleTransform(0.9, 0.9);
            }

            // Setting MinOpacity and then 1 in the same pass lets the opacity transition animate
            // from MinOpacity up to 1 over Duration.
            AssociatedObject.Opacity = 1;

            // Same pattern for scale: 0.9 then 1 gives a 90%-to-100% grow when the transform
            // transition is present.
            if (DoRescaling)
            {
                // Then scale to the normal size
                AssociatedObject.RenderTransform = new ScaleTransform(1, 1);
            }
        }
    }
}
