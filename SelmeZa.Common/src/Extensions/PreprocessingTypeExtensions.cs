/*
 * Provides display titles for preprocessing steps and places each step relative to the main erase
 * task. Writing the signature runs before the main task, while formatting and verifying the
 * signature run after it.
 */
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Extensions;

public static class PreprocessingTypeExtensions
{
    public static string GetFormattingTitle(this FileSystemType fileSystem)
    {
        return Str.Get("Erase_FormattingTo", fileSystem);
    }

    public static string? GetSignatureTitle(this PreprocessingType type)
    {
        // Formatting has no signature title; its title comes from GetFormattingTitle, which
        // inserts the file system name.
        return type switch
        {
            PreprocessingType.WritingSignature => Str.Get("Erase_WritingSignature"),
            PreprocessingType.VerifyingSignature => Str.Get("Erase_VerifyingSignature"),
            _ => null
        };
    }

    public static bool IsBeforeMainTask(this PreprocessingType type)
    {
        // Only WritingSignature counts as before the main task.
        return type is PreprocessingType.WritingSignature;
    }

    public static bool IsAfterMainTask(this PreprocessingType type)
    {
        return type is PreprocessingType.Formatting or PreprocessingType.VerifyingSignature;
    }

    public static bool IsBeforeOrAfterMainTask(this PreprocessingType type)
    {
        return type.IsBeforeMainTask() || type.IsAfterMainTask();
    }
}
