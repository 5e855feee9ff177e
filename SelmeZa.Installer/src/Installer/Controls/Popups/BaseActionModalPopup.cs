/*
 * Supplies the result plumbing shared by modal popups: each instance owns one
 * TaskCompletionSource, completed with a DialogModel when the user picks the primary action (Yes
 * plus subclass data), the secondary action (No), or closes (None, also on Escape). Callers await
 * ShowModalPopup, which only returns that task, so putting the control on screen happens
 * elsewhere. Subclasses supply GetData and may override the three actions.
 */
using Avalonia;
using Avalonia.Controls.Templates;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Templates;
using SelmeZa.Installer.Models;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace SelmeZa.Installer.Controls.Popups;

public abstract class BaseActionModalPopup : UserControl
{
    /// <summary>
    /// Name of the child to focus on load; ActionPopup sets it, and null or empty means its primary
    /// button.
    /// </summary>
    protected string __FocusControlName;

    public static readonly StyledProperty<string> PrimaryActionNameProperty =
        AvaloniaProperty.Register<BaseActionModalPopup, string>(nameof(PrimaryActionName));

    public static readonly StyledProperty<string> SecondaryActionNameProperty =
        AvaloniaProperty.Register<BaseActionModalPopup, string>(nameof(SecondaryActionName));

    public string SecondaryActionName
    {
        get => GetValue(SecondaryActionNameProperty);
        set => SetValue(SecondaryActionNameProperty, value);
    }

    public string PrimaryActionName
    {
        get => GetValue(PrimaryActionNameProperty);
        set => SetValue(PrimaryActionNameProperty, value);
    }

    /// <summary>
    /// Returns the same task on every call; it finishes only when one of the actions sets the
    /// result.
    /// </summary>
    public Task<DialogModel> ShowModalPopup()
    {
        return __ShowModalPopupCompletionSource.Task;
    }

    protected virtual void CloseAction(object d, RoutedEventArgs e)
    {
        // SetResult throws InvalidOperationException once the source is completed, so a second
        // close or click after any result throws.
        __ShowModalPopupCompletionSource.SetResult(new DialogModel
        {
            Result = DialogResult.None
        });
    }

    protected void OnPrimaryClick(object d, RoutedEventArgs e)
    {
        PrimaryAction();
    }

    protected void OnSecondaryClick(object d, RoutedEventArgs e)
    {
        SecondaryAction();
    }

    protected virtual void PrimaryAction() {
        // GetData runs at click time, so the data reflects the view model as it is when the
        // primary button is pressed.
        __ShowModalPopupCompletionSource.SetResult(new DialogModel
        {
            Result = DialogResult.Yes,
            Data = GetData()
        });
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key == Key.Escape)
        {
            CloseAction(this, new RoutedEventArgs());
        }
    }

    protected virtual void SecondaryAction()
    {
        __ShowModalPopupCompletionSource.SetResult(new DialogModel
        {
            Result = DialogResult.No
        });
    }

    protected DataTemplate GetPopupDataTemplateByName(string templateName)
    {
        // A resource of another type becomes null through the as cast, and a missing
        // Application.Current also yields null.
        if (Application.Current?.TryGetResource(templateName, out var value) == true)
        {
            return value as DataTemplate;
        }
        return null;
    }

    protected abstract object GetData();

    /// <summary>
    /// Created without options, so awaiting continuations may run inline on the thread that calls
    /// SetResult.
    /// </summary>
    protected readonly TaskCompletionSource<DialogModel> __ShowModalPopupCompletionSource = new();
}
