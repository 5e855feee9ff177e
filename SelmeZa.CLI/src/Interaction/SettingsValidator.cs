/*
 * Turns a FluentValidation result into a Spectre.Console ValidationResult: success when valid,
 * otherwise an error joining the messages with " | ", or a generic error when Validate returns
 * null.
 */
using FluentValidation;
using Spectre.Console;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Interaction;

public static class SettingsValidator
{
    public static ValidationResult ValidateSettings<T>(this IValidator<T> validator, T settings)
    {
        FluentValidation.Results.ValidationResult? r = validator.Validate(settings);
        return r is not null
            ? r.IsValid ? ValidationResult.Success() : ValidationResult.Error(r.ToString(" | "))
            : ValidationResult.Error("Validation error");
    }
}
