/*
 * Validates an e-mail address in the attached box when the box loses focus, and shows the first
 * validation error as its hint. Focusing the box again clears the error state and the hint.
 * Editing therefore starts clean each time, and the input is checked again on leaving. The
 * validator is resolved once, from the service locator, when the behavior is created.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;
using FluentValidation;
using FluentValidation.Results;
using SelmeZa.Common;
using SelmeZa.Common.Validators;
using SelmeZa.UI.Controls;

namespace SelmeZa.UI.Behaviors;

public class EmailValidationBehavior : Behavior<RichTextBox>
{
    private readonly EmailValidator __EmailValidator;

    public EmailValidationBehavior()
    {
        __EmailValidator = ApplicationServiceLocator.GetService<EmailValidator>();
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject is not null)
        {
            AssociatedObject.LostFocus += OnLostFocus;
            AssociatedObject.GotFocus += OnGotFocus;
        }
    }

    private void OnGotFocus(object? sender, GotFocusEventArgs e)
    {
        if (AssociatedObject is null)
            return;

        AssociatedObject.IsError = false;
        AssociatedObject.HintText = string.Empty;
    }

    protected override void OnDetaching()
    {
        if (AssociatedObject is not null)
        {
            AssociatedObject.LostFocus -= OnLostFocus;
            AssociatedObject.GotFocus -= OnGotFocus;
        }
        base.OnDetaching();
    }

    private void OnLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (AssociatedObject is null)
            return;

        string email = AssociatedObject.Text ?? string.Empty;
        ValidationResult result = __EmailValidator.Validate(email);

        // A valid result leaves the box untouched. Any earlier error was already cleared by
        // OnGotFocus.
        if (result.IsValid)
            return;

        AssociatedObject.IsError = true;
        // Only the first error message is shown, even when the validator reports several.
        AssociatedObject.HintText = result.Errors[0].ErrorMessage;
    }
}
