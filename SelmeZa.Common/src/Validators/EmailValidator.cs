using FluentValidation;

namespace SelmeZa.Common.Validators;

/// <summary>
/// Validator for validating email addresses.
/// Provides FluentValidation rules to ensure email strings are not null, not empty, and match a valid email pattern.
/// </summary>
public class EmailValidator : AbstractValidator<string>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailValidator" /> class.
    /// </summary>
    public EmailValidator()
    {
        // Messages are read once, when the validator is constructed. A missing resource key makes
        // the constructor throw ResourceNotFoundException.
        RuleFor(x => x)
            .NotNull().WithMessage(Str.Get("EmailIsRequired"))
            .NotEmpty().WithMessage(Str.Get("EmailIsRequired"))
            .Matches(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$").WithMessage(Str.Get("InvalidEmail"));
    }
    #endregion
}
