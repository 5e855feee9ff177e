using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.UI.Controls.Modal;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeZa.UI.Views.IdentifyData;

/// <summary>
/// Identify's tabbed body. The tab strip and slot fields live here, bound through this
/// control's own declarative bindings.
/// <para>
/// Copied-notice animation: the notice is a <see cref="Popup"/> opened on the action button
/// of the enclosing <see cref="ActionPopup"/>.
/// </para>
/// <para>
/// The fade runs on a style-driven <c>.visible</c> class set from code. The hide defers
/// <c>Popup.IsOpen=false</c> until the opacity transition ends, so the notice is not torn down
/// mid-fade. Quick-toggling is handled by a generation counter: a stale delayed action
/// self-discards.
/// </para>
/// </summary>
public partial class IdentifyDataView : UserControl
{
    /// Vertical gap between the action button and the notice.
    private const double NOTICE_GAP = 8.0;

    /// The action button the notice anchors to, looked up by name.
    private const string COPY_BUTTON_NAME = "PrimaryButton";

    /// The one style-driven class the notice fades on (both directions).
    private const string VISIBLE_CLASS = "visible";

    /// Bumped on every show/hide request &#8212; a delayed fade-in or close captured at an
    /// old generation discards itself, so a quick toggle can never show a CLOSING notice.
    private int __NoticeGeneration;

    /// <summary>Default constructor is required for Avalonia XAML.</summary>
    public IdentifyDataView() => AvaloniaXamlLoader.Load(this);

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A DataContext of any other type gets no subscription, so the notice never shows for it.
        if (DataContext is IdentifyDataViewModel viewModel)
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>Open/close the notice on <see cref="IdentifyDataViewModel.IsCopiedNoticeVisible"/>.</summary>
    private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IdentifyDataViewModel.IsCopiedNoticeVisible))
            return;

        // The sender is the view model subscribed in OnDataContextChanged, because this handler is
        // attached only there.
        if (((IdentifyDataViewModel)sender!).IsCopiedNoticeVisible)
            ShowCopiedNotice();
        else
            await HideCopiedNotice();
    }

    /// <summary>Open the notice popup on the action button and fade the notice in.</summary>
    private void ShowCopiedNotice()
    {
        // The generation is bumped before the lookups, so even when nothing opens, an earlier
        // queued fade-in or close still drops out.
        var generation = ++__NoticeGeneration;

        var popup = this.FindControl<Popup>("CopiedNoticePopup");
        var notice = this.FindControl<Border>("CopiedNotice");
        // The action button belongs to the enclosing ActionPopup, not to this control. Outside
        // one, the lookup yields null and no notice is shown.
        var copyButton = this.FindAncestorOfType<ActionPopup>()?.FindControl<Button>(COPY_BUTTON_NAME);
        if (popup == null || notice == null || copyButton == null)
            return;

        // Anchor to the action button, lifted by the gap.
        popup.PlacementTarget = copyButton;
        // A negative offset moves the notice up, away from the button.
        popup.VerticalOffset = -NOTICE_GAP;
        popup.IsOpen = true;

        // Fade-in deferred one dispatch after the open, so the fresh Popup measures first
        // and the class change lands as a transition.
        Dispatcher.UIThread.Post(() =>
        {
            // A hide or another show after this request changed the generation, so this fade-in is
            // stale.
            if (generation != __NoticeGeneration)
                return;

            notice.Classes.Set(VISIBLE_CLASS, true);
        }, DispatcherPriority.Loaded);
    }

    /// <summary>Fade out (style-driven) and close the Popup only after the transition ends.</summary>
    private async Task HideCopiedNotice()
    {
        // Bumping here makes any fade-in still queued by ShowCopiedNotice discard itself, so a
        // quick hide cannot be undone by a late show.
        var generation = ++__NoticeGeneration;

        var popup = this.FindControl<Popup>("CopiedNoticePopup");
        var notice = this.FindControl<Border>("CopiedNotice");
        if (popup == null || notice == null)
            return;

        // Removing the class starts the style-driven fade while the popup stays open.
        notice.Classes.Set(VISIBLE_CLASS, false);

        // The wait matches the notice's opacity transition, so the popup closes only once the
        // fade-out has finished. If the notice has no opacity DoubleTransition, the wait is zero
        // and the popup closes at once.
        await Task.Delay(FadeDurationOf(notice));

        // A re-show during the delay bumped the generation &#8212; honor it instead of closing.
        if (generation == __NoticeGeneration)
            popup.IsOpen = false;
    }

    /// <summary>The opacity transition's duration, or <see cref="TimeSpan.Zero"/>.</summary>
    private static TimeSpan FadeDurationOf(global::Avalonia.Animation.Animatable control) =>
        control.Transitions?
            .OfType<global::Avalonia.Animation.DoubleTransition>()
            .FirstOrDefault(transition => transition.Property == global::Avalonia.Visual.OpacityProperty)
            ?.Duration
        ?? TimeSpan.Zero;
}
