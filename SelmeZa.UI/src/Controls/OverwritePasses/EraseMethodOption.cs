using System.Collections.Generic;
using SelmeZa.Common;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.OverwritePasses;

/// <summary>
/// Optionsset for <see cref="EraseMethodCard"/>:
/// Single-Pass or Predefined Standard.
/// </summary>
/// <param name="Mode">Selected pass mode.</param>
/// <param name="Preset">Selected standard for Preset, otherwise <c>null</c>.</param>
/// <param name="Title">Card title.</param>
/// <param name="Description">One-line description.</param>
public sealed record EraseMethodOption(
    ErasePlanMode   Mode,
    ErasePlanPreset? Preset,
    string          Title,
    string          Description)
{
    /// <summary>The selectable erase methods.</summary>
    public static IReadOnlyList<EraseMethodOption> All() =>
    [
        new(ErasePlanMode.SinglePass, null,
            Str.Get("ErasePassMode_Single"),
            Str.Get("ErasePassMode_Single_Subtitle")),
        new(ErasePlanMode.MultiPass, ErasePlanPreset.Dod,
            Str.Get("ErasePreset_Dod"),
            Str.Get("ErasePreset_Dod_Subtitle")),
        new(ErasePlanMode.MultiPass, ErasePlanPreset.Custom,
            Str.Get("ErasePreset_Custom"),
            Str.Get("ErasePreset_Custom_Subtitle")),
    ];

    /// <summary>
    /// Checks wether this card represents the given (mode, preset).
    /// </summary>
    public bool Matches(ErasePlanMode mode, ErasePlanPreset preset)
        => Mode == mode && (Preset is null || Preset == preset);
}
