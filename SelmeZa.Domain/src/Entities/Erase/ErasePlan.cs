/*
 * Converts between pass lists and short string descriptors. The keywords "random" and "verify"
 * match case-insensitively, and every other string is taken as a hex pattern. The presets are
 * written as descriptor arrays, and their descriptor forms round-trip through ErasePass.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

// Named multi-pass erasure plans and their descriptor form.
public static class ErasePlan
{
    public const int MAX_PASSES = 35;

    public const int SANITIZE_PATTERN_MAX_BYTES = 4;

    public const string RANDOM_DESCRIPTOR = "random";
    public const string VERIFY_DESCRIPTOR = "verify";

    /// <summary>
    /// Four passes in order: 00, FF, random, then verify.
    /// </summary>
    public static IReadOnlyList<ErasePass> Dod() =>
        FromDescriptors(["00", "FF", RANDOM_DESCRIPTOR, VERIFY_DESCRIPTOR]);

    public static IReadOnlyList<string> DodDescriptors() => ToDescriptors(Dod());

    public static IReadOnlyList<ErasePass> CustomDefault() =>
        FromDescriptors(["00", "FF", "55", VERIFY_DESCRIPTOR]);

    public static IReadOnlyList<string> CustomDefaultDescriptors() => ToDescriptors(CustomDefault());

    /// <summary>
    /// Each descriptor becomes one pass, in the same order, and a pattern string is kept exactly as
    /// given.
    /// </summary>
    public static IReadOnlyList<ErasePass> FromDescriptors(IReadOnlyList<string> descriptors) =>
        descriptors.Select(ToPass).ToArray();

    public static IReadOnlyList<string> ToDescriptors(IReadOnlyList<ErasePass> passes) =>
        passes.Select(ToDescriptor).ToArray();

    public static bool IsVerify(string? descriptor) => Is(descriptor, VERIFY_DESCRIPTOR);

    /// <summary>
    /// Any string other than the two keywords yields Pattern, and nothing checks that it is hex.
    /// </summary>
    public static ErasePassKind KindOf(string descriptor) =>
        Is(descriptor, RANDOM_DESCRIPTOR) ? ErasePassKind.Random
        : Is(descriptor, VERIFY_DESCRIPTOR) ? ErasePassKind.Verify
        : ErasePassKind.Pattern;

    /// <summary>
    /// A Pattern kind always has a non-null Pattern, because Kind falls back to Random when Pattern
    /// is null.
    /// </summary>
    private static string ToDescriptor(ErasePass pass) => pass.Kind switch
    {
        ErasePassKind.Random => RANDOM_DESCRIPTOR,
        ErasePassKind.Verify => VERIFY_DESCRIPTOR,
        _ => pass.Pattern!
    };

    private static ErasePass ToPass(string descriptor) => KindOf(descriptor) switch
    {
        ErasePassKind.Random => ErasePass.Random(),
        ErasePassKind.Verify => ErasePass.Verify(),
        _ => ErasePass.Hex(descriptor)
    };

    /// <summary>
    /// A null descriptor never equals a keyword, so it is treated as neither random nor verify.
    /// </summary>
    private static bool Is(string? descriptor, string known) =>
        known.Equals(descriptor, StringComparison.OrdinalIgnoreCase);
}
