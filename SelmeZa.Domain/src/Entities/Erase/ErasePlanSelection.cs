using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

// How the drive is overwritten: a single pass with one pattern, or a multi-pass plan
// taken from a preset or from custom passes.
public sealed record ErasePlanSelection
{
    public const string DEFAULT_PATTERN = "00";

    public ErasePlanMode Mode { get; init; } = ErasePlanMode.MultiPass;

    // The single-pass fill as a hex string.
    public string? SinglePassPattern { get; init; } = DEFAULT_PATTERN;

    // Meaningful only in multi-pass mode.
    public ErasePlanPreset Preset { get; init; } = ErasePlanPreset.Dod;

    public IReadOnlyList<string>? CustomPassDescriptors { get; init; } = ErasePlan.CustomDefaultDescriptors();

    /// <summary>
    /// Single-pass mode reports Custom no matter what Preset holds.
    /// </summary>
    public ErasePlanPreset EffectivePreset =>
        Mode == ErasePlanMode.MultiPass ? Preset : ErasePlanPreset.Custom;

    // Whether the custom passes end with a verification pass.
    public bool IncludesVerifyPass =>
        CustomPassDescriptors is { Count: > 0 } passes && ErasePlan.IsVerify(passes[^1]);

    // The writes, with any verification pass moved to the end.
    public IReadOnlyList<string> Descriptors
    {
        get
        {
            if (Mode == ErasePlanMode.SinglePass)
                return [SinglePassPattern!];

            IReadOnlyList<string> writes = Preset == ErasePlanPreset.Dod
                ? ErasePlan.DodDescriptors()
                : CustomPassDescriptors ?? [];

            List<string> passes = new(writes.Count + 1);
            // Every verification entry is removed here, wherever it sits in the list.
            foreach (string? pass in writes.Where(static pass => !ErasePlan.IsVerify(pass)))
                passes.Add(pass);

            // Verify is added back only when the custom list ends with one, so
            // ["00","verify","FF"] yields ["00","FF"], and ["00","FF","verify"] yields the same
            // list.
            if (IncludesVerifyPass)
                passes.Add(ErasePlan.VERIFY_DESCRIPTOR);

            return passes;
        }
    }

    public static ErasePlanSelection Default() => new();
}
