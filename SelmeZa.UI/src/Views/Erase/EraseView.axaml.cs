/*
 * Code-behind for the erase screen that hooks into the current mode-selection view model and, when
 * that model asks to reveal a sanitize-pattern error, scrolls to the visible pattern text box,
 * focuses it and puts the caret at the end. Typing in the focused box marks the pattern as being
 * edited, while Enter or losing focus ends the edit.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseView : ViewBase {
    private const string SANITIZE_PATTERN_FIELD = "SanitizePatternTextBox";
    /// <summary>
    /// Remembers the model whose event is hooked, so the handler can be detached when the
    /// DataContext changes.
    /// </summary>
    private EraseModeSelectionViewModel? __SubscribedModes;

    public EraseView() {
        InitializeComponent();
    }

    private EraseModeSelectionViewModel? Modes {
        get { return (DataContext as EraseViewModel)?.Modes; }
    }

    public override void SetFirstFocus() {
        SourceTargetSelection.SetFirstFocus();
    }

    protected override void OnDataContextChanged(System.EventArgs e) {
        base.OnDataContextChanged(e);

        // Detach from the previous model first, so a replaced context no longer calls into this
        // view.
        if(__SubscribedModes != null) {
            __SubscribedModes.SanitizePatternErrorRevealRequested -= OnSanitizePatternErrorRevealRequested;
        }

        __SubscribedModes = Modes;

        if(__SubscribedModes != null) {
            __SubscribedModes.SanitizePatternErrorRevealRequested += OnSanitizePatternErrorRevealRequested;
        }
    }

    private void View_OnKeyDown(object sender, KeyEventArgs e) {
        MoveFocusIfNeeded(e, ActionButton, OptionsButton, SourceTargetSelection.TargetList);
    }

    private void OnSanitizePatternTextChanged(object sender, TextChangedEventArgs e) {
        // Only text changes in a focused box set the flag, so changes made while it is unfocused
        // are ignored.
        if(sender is TextBox { IsFocused: true }) {
            Modes?.IsEditingSanitizePattern = true;
        }
    }

    private void OnSanitizePatternKeyDown(object sender, KeyEventArgs e) {
        if(e.Key == Key.Enter) {
            Modes?.IsEditingSanitizePattern = false;
        }
    }

    private void OnSanitizePatternLostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e) {
        Modes?.IsEditingSanitizePattern = false;
    }

    private void OnSanitizePatternErrorRevealRequested(object sender, System.EventArgs e) {
        // Posted at Background priority, so it runs after higher-priority dispatcher work that is
        // already queued.
        Dispatcher.UIThread.Post(RevealSanitizePattern, DispatcherPriority.Background);
    }

    private void RevealSanitizePattern() {
        // Matches by name and effective visibility, so a hidden copy of the box is never focused.
        TextBox? textBox = this.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(box => box.Name == SANITIZE_PATTERN_FIELD && box.IsEffectivelyVisible);

        if(textBox == null) {
            return;
        }

        textBox.BringIntoView();
        textBox.Focus();
        // A null Text gives caret index 0.
        textBox.CaretIndex = textBox.Text?.Length ?? 0;
    }
}
