/*
 * Reconciles stored erase settings with the plan model and converts them to and from an
 * ErasePlanSelection. Normalize first rebuilds PassDescriptors from the older fields, and every
 * later step relies on that list being non-null. It then fills the custom descriptors, the
 * single-pass pattern and, only if it is unset, the mode.
 */
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.DB.ProcessSettings;

public static class RecentEraseSettingsNormalizer
{
    public static void Normalize(RecentEraseProcessSettings settings)
    {
        // Must run first, because the steps below read the PassDescriptors and Preset that it
        // sets.
        NormalizeLegacyPlan(settings);
        settings.CustomPassDescriptors = CustomPassDescriptorsOf(settings);
        settings.SinglePassPattern = SinglePassPatternOf(settings);
        settings.Mode ??= ModeOf(settings);
    }

    public static ErasePlanSelection ToSelection(RecentEraseProcessSettings settings) => new()
    {
        Mode = settings.Mode ?? ErasePlanMode.MultiPass,
        SinglePassPattern = settings.SinglePassPattern,
        Preset = settings.Preset,
        CustomPassDescriptors = settings.CustomPassDescriptors
    };

    public static void Apply(RecentEraseProcessSettings settings, ErasePlanSelection selection)
    {
        settings.Mode = selection.Mode;
        settings.SinglePassPattern = selection.SinglePassPattern;
        settings.Preset = selection.Preset;
        // The lists are copied, so the settings never share the selection's collections.
        settings.CustomPassDescriptors = selection.CustomPassDescriptors.ToList();
        settings.PassDescriptors = selection.Descriptors.ToList();
    }

    private static void NormalizeLegacyPlan(RecentEraseProcessSettings settings)
    {
        // A non-empty descriptor list is kept as it is. Otherwise a legacy Pattern becomes a
        // one-pass Custom plan, and with neither present the DoD preset is used.
        if (settings.PassDescriptors is { Count: > 0 })
            return;

        if (!string.IsNullOrEmpty(settings.Pattern))
        {
            settings.Preset = ErasePlanPreset.Custom;
            settings.PassDescriptors = new List<string> { settings.Pattern };
            return;
        }

        settings.Preset = ErasePlanPreset.Dod;
        settings.PassDescriptors = ErasePlan.DodDescriptors().ToList();
    }

    private static List<string> CustomPassDescriptorsOf(RecentEraseProcessSettings settings)
    {
        if (settings.CustomPassDescriptors is { Count: > 0 })
            return settings.CustomPassDescriptors;

        // A non-custom preset gets the default custom list rather than a copy of that preset's
        // passes.
        if (settings.Preset != ErasePlanPreset.Custom)
            return ErasePlan.CustomDefaultDescriptors().ToList();

        return settings.PassDescriptors.ToList();
    }

    private static string SinglePassPatternOf(RecentEraseProcessSettings settings)
    {
        if (!string.IsNullOrEmpty(settings.SinglePassPattern))
            return settings.SinglePassPattern;

        // Falls back from the first pattern descriptor to the legacy Pattern and then to "00"; ??
        // lets an empty Pattern through, so only a null one reaches "00".
        return settings.PassDescriptors.FirstOrDefault(IsPattern)
            ?? settings.Pattern
            ?? "00";
    }

    private static ErasePlanMode ModeOf(RecentEraseProcessSettings settings)
    {
        // SinglePass only for a Custom plan with exactly one pattern descriptor; for example,
        // Custom with two patterns gives MultiPass.
        if (settings.Preset == ErasePlanPreset.Custom
            && settings.PassDescriptors is { Count: 1 } passes
            && IsPattern(passes[0]))
        {
            return ErasePlanMode.SinglePass;
        }

        return ErasePlanMode.MultiPass;
    }

    private static bool IsPattern(string descriptor) =>
        ErasePlan.KindOf(descriptor) == ErasePassKind.Pattern;
}
