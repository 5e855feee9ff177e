using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;

namespace SelmeZa.UI.Controls.Modal.BasePopups;

/// <summary>
/// A popup shown in the main window's popup panel: caption, description, the inner content drawn
/// by a named template, and a primary and a secondary button. ShowModalPopup completes with the
/// first answer.
/// </summary>
public class ModalPopup : UserControl
{
    public static readonly StyledProperty<bool> CanApplyPrimaryActionProperty =
        AvaloniaProperty.Register<ModalPopup, bool>(nameof(CanApplyPrimaryAction), true);

    public static readonly StyledProperty<bool> CanCancelProperty =
        AvaloniaProperty.Register<ModalPopup, bool>(nameof(CanCancel), true);

    public static readonly StyledProperty<string?> DisabledActionsToolTipProperty =
        AvaloniaProperty.Register<ModalPopup, string?>(nameof(DisabledActionsToolTip));

    public static readonly StyledProperty<ContentControl?> InnerContentProperty =
        AvaloniaProperty.Register<ModalPopup, ContentControl?>(nameof(InnerContent));

    protected readonly TaskCompletionSource<DialogResult> __ShowModalPopupCompletionSource = new();
    protected string? __FocusControlName;

    private readonly Button __PrimaryButton = new() { Name = "PrimaryButton", Classes = { "accent" }, MinWidth = 100 };
    private readonly Button __SecondaryButton = new() { Name = "SecondaryButton", MinWidth = 100 };

    public bool CanApplyPrimaryAction
    {
        get => GetValue(CanApplyPrimaryActionProperty);
        set => SetValue(CanApplyPrimaryActionProperty, value);
    }

    public bool CanCancel
    {
        get => GetValue(CanCancelProperty);
        set => SetValue(CanCancelProperty, value);
    }

    public string? DisabledActionsToolTip
    {
        get => GetValue(DisabledActionsToolTipProperty);
        set => SetValue(DisabledActionsToolTipProperty, value);
    }

    public ContentControl? InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public string? Caption { get; }
    public string? Description { get; }

    public ModalPopup(string? caption, string? description, string? primaryActionName, string? secondaryActionName,
                      object? content, string? templateKey)
    {
        Caption = caption;
        Description = description;
        SetInnerContent(content, templateKey);

        __PrimaryButton.Content = primaryActionName;
        __PrimaryButton.IsVisible = !string.IsNullOrEmpty(primaryActionName);
        __PrimaryButton.Click += (_, _) => PrimaryAction();
        __PrimaryButton[!IsEnabledProperty] = this[!CanApplyPrimaryActionProperty];
        __SecondaryButton.Content = secondaryActionName;
        __SecondaryButton.IsVisible = !string.IsNullOrEmpty(secondaryActionName);
        __SecondaryButton.Click += (_, _) => SecondaryAction();
        __SecondaryButton[!IsEnabledProperty] = this[!CanCancelProperty];

        var body = new StackPanel { Spacing = 16, MinWidth = 360, MaxWidth = 640 };
        if (!string.IsNullOrEmpty(caption))
            body.Children.Add(new Header { Text = caption, FontSize = 20, TextWrapping = TextWrapping.Wrap });
        // A YesBoxPopupContent shows the description itself (YesBoxPopupTemplate), with its alignment.
        if (!string.IsNullOrEmpty(description) && content is not YesBoxPopupContent)
            body.Children.Add(new Text { Text = description, TextWrapping = TextWrapping.Wrap });
        var inner = new ContentPresenter();
        inner[!ContentPresenter.ContentProperty] = this[!InnerContentProperty];
        body.Children.Add(inner);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, HorizontalAlignment = HorizontalAlignment.Right };
        buttons[!ToolTip.TipProperty] = this[!DisabledActionsToolTipProperty];
        buttons.Children.Add(__SecondaryButton);
        buttons.Children.Add(__PrimaryButton);
        body.Children.Add(buttons);

        Content = new Border
        {
            Padding = new Thickness(24),
            CornerRadius = new CornerRadius(12),
            [!Border.BackgroundProperty] = this.GetResourceObservable("UpperSurfaceColor", ToBrush).ToBinding(),
            Child = body
        };
    }

    private static object? ToBrush(object? value) => value is Color color ? new SolidColorBrush(color) : value;

    public Task<DialogResult> ShowModalPopup() => __ShowModalPopupCompletionSource.Task;

    /// <summary>
    /// Replaces the inner content; the template is looked up by key in the application resources,
    /// and content without a template is shown only when it is a control itself.
    /// </summary>
    public void SetInnerContent(object? content, string? templateKey)
    {
        IDataTemplate? template = null;
        if (templateKey != null && Application.Current?.TryGetResource(templateKey, Application.Current.ActualThemeVariant, out var value) == true)
            template = value as IDataTemplate;

        InnerContent = content == null || (template == null && content is not Control)
            ? null
            : new ContentControl { Content = content, ContentTemplate = template };

        if (content is IInitialConfirmState initialState)
            CanApplyPrimaryAction = initialState.CanConfirm;
        if (content is ICanConfirm canConfirm)
            canConfirm.CanConfirmChanged += (_, value) => CanApplyPrimaryAction = value;
    }

    protected virtual void PrimaryAction()
    {
        if (CanApplyPrimaryAction)
            __ShowModalPopupCompletionSource.TrySetResult(DialogResult.Ok);
    }

    protected virtual void SecondaryAction()
    {
        __ShowModalPopupCompletionSource.TrySetResult(DialogResult.Cancel);
    }

    protected virtual void CloseAction(object? sender, RoutedEventArgs e)
    {
        __ShowModalPopupCompletionSource.TrySetResult(DialogResult.None);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape && CanCancel)
            CloseAction(this, new RoutedEventArgs());
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        Control? focus = string.IsNullOrEmpty(__FocusControlName) ? __PrimaryButton : this.FindChildByName<Control>(__FocusControlName);
        focus?.Focus(NavigationMethod.Unspecified);
    }
}
