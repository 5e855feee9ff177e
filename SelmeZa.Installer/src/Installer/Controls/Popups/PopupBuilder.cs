/*
 * Gathers popup settings through chained With calls, each storing one value and returning the same
 * builder, then hands them all to the ActionPopup constructor in BuildActionPopup. Values never
 * set stay null; a null focus name makes the popup focus its primary button.
 */
using SelmeZa.Installer.Controls.Popups;
using SelmeZa.Installer.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Installer.Controls.Popups;

public class PopupBuilder
{
    #region Fields

    string __Caption;
    string __PrimaryButtonName;
    string __SecondaryButtonName;
    string __InnerTemplateName;
    object __ViewModel;
    string __FocusControlName;

    #endregion

    #region Methods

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

    /// <summary>
    /// Stored as object, so the type argument here is not kept; BuildActionPopup chooses the type
    /// again.
    /// </summary>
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

    /// <summary>
    /// The view model is cast with as T, so a value that is not a T reaches the popup as null
    /// content instead of throwing; the trim annotation keeps T's members available for binding.
    /// </summary>
    public ActionPopup BuildActionPopup<
    [DynamicallyAccessedMembers(TrimAttributes.TrimmableMembers)]T>() where T : class
    {
        return new ActionPopup(__Caption, __PrimaryButtonName, __SecondaryButtonName, __InnerTemplateName, __ViewModel as T, __FocusControlName);
    }

    #endregion
}
