/*
 * Adapts a FluentValidation result into a Spectre.Console ValidationResult, joining failure
 * messages with " | ".
 */
using FluentValidation;
using Spectre.Console;
namespace SelmeZa.CLI.Interaction;

public static class InputValidator
{
    public static ValidationResult ValidateSettings<T>(this IValidator<T> validator, T settings)
    {
        var res = validator.Validate(settings);

        if (res != null && !res.IsValid)
            return ValidationResult.Error(res.ToString(" | "));

        if (res != null && res.IsValid)
            return ValidationResult.Success();

        // Reached only if Validate returned null.
        return ValidationResult.Error("Validation error");
    }
}
