namespace SelmeZa.UI.Controls.Modal;

/// <summary>
/// Collects popup settings; any setting left unset reaches ActionPopup as null.
/// </summary>
public class PopupBuilder
{
    string? __Caption;
    string? __PrimaryButtonName;
    string? __SecondaryButtonName;
    string? __InnerTemplateName;
    object? __ViewModel;
    string? __FocusControlName;

    public PopupBuilder WithCaption(string caption)
    {
        __Caption = caption;
        return this;
    }

    public PopupBuilder WithPrimaryButtonName(string primaryButtonName)
    {
        __PrimaryButtonName = primaryButtonName;
        return this;
    }

    public PopupBuilder WithSecondaryButtonName(string secondaryButtonName)
    {
        __SecondaryButtonName = secondaryButtonName;
        return this;
    }

    public PopupBuilder WithInnerTemplateName(string innerTemplateName)
    {
        __InnerTemplateName = innerTemplateName;
        return this;
    }

    public PopupBuilder WithViewModel<T>(T viewModel)
    {
        __ViewModel = viewModel;
        return this;
    }

    public PopupBuilder WithFocus(string controlName)
    {
        __FocusControlName = controlName;
        return this;
    }

    public ActionPopup BuildActionPopup<T>() where T : class
        => new ActionPopup(__Caption, __PrimaryButtonName, __SecondaryButtonName, __InnerTemplateName, __ViewModel as T, __FocusControlName);
}
