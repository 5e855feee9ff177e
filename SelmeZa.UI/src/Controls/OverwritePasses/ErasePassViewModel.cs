using System;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.OverwritePasses;

/// <summary>
/// The editable representation of a
/// <see cref="SelmeZa.Domain.Enums.ErasePassKind.Pattern"/> and
/// <see cref="SelmeZa.Domain.Enums.ErasePassKind.Random"/> pass.
/// </summary>
public partial class ErasePassViewModel : ObservableObject
{
    /// <summary>
    /// Limit counts hex characters, not bytes, so 1024 characters allow at most 512 pattern bytes.
    /// </summary>
    private const int MAX_PATTERN_LENGTH = 1024;

    /// <summary>
    /// The actual, running number of this pass (since passes can be
    /// deleted from and added to the list) .
    /// </summary>
    [ObservableProperty]
    public partial int Order { get; set; }

    /// <summary>
    /// Nearly every derived property reads Kind, so each must be listed here. A new derived
    /// property needs its own attribute, or bindings keep showing stale values.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Descriptor))]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    [NotifyPropertyChangedFor(nameof(HasError))]
    [NotifyPropertyChangedFor(nameof(ShowsError))]
    [NotifyPropertyChangedFor(nameof(ErrorText))]
    [NotifyPropertyChangedFor(nameof(DisplayValue))]
    [NotifyPropertyChangedFor(nameof(Description))]
    [NotifyPropertyChangedFor(nameof(IsPattern))]
    [NotifyPropertyChangedFor(nameof(IsRandom))]
    public partial ErasePassKind Kind { get; set; } = ErasePassKind.Pattern;

    /// <summary>
    /// Description, IsPattern and IsRandom depend only on Kind, so they are not notified here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Descriptor))]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    [NotifyPropertyChangedFor(nameof(HasError))]
    [NotifyPropertyChangedFor(nameof(ShowsError))]
    [NotifyPropertyChangedFor(nameof(ErrorText))]
    [NotifyPropertyChangedFor(nameof(DisplayValue))]
    public partial string? Pattern { get; set; } = "00";

    /// <summary>Editing mode.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsError))]
    public partial bool IsEditing { get; set; }

    public bool IsPattern => Kind == ErasePassKind.Pattern;
    public bool IsRandom  => Kind == ErasePassKind.Random;

    /// <summary>
    /// The pass string, as the erase plan understands it.
    /// (Invalid values included)
    /// </summary>
    public string? Descriptor => IsRandom ? "random" : Pattern;

    public bool HasError  => !IsValid;
    /// <summary>
    /// Hides the error while editing, so half-typed input such as "A" is not flagged until editing
    /// ends.
    /// </summary>
    public bool ShowsError => HasError && !IsEditing;

    /// <summary>Error message; <c>null</c>, if valid.</summary>
    public string? ErrorText
        => IsPattern ? HexPatternRules.ErrorOf(Pattern, MAX_PATTERN_LENGTH) : null;

    /// <summary>
    /// Random passes are always valid, because ErrorText is only computed for patterns.
    /// </summary>
    public bool IsValid => ErrorText is null;

    /// <summary>Formatted display of the value.</summary>
    public string DisplayValue
        => IsRandom ? Str.Get("ErasePass_Random") : "0x" + Pattern?.ToUpperInvariant();

    /// <summary>Short description for the list (pass protocol).</summary>
    public string Description
        => IsRandom ? Str.Get("ErasePass_RandomData") : Str.Get("ErasePass_FixedByteOverwrite");

    /// <summary>creates a VM out of a serialized pass string.</summary>
    /// <exception cref="ArgumentException">When the pass is a Verify pass.</exception>
    public static ErasePassViewModel FromDescriptor(string descriptor)
    {
        ErasePassKind kind = ErasePlan.KindOf(descriptor);
        // Only Pattern and Random passes can be edited in this list, so a Verify descriptor is
        // rejected.
        if (kind == ErasePassKind.Verify)
            throw new ArgumentException(
                $"Verify is not an editable pass: '{descriptor}'.", nameof(descriptor));

        // Random passes carry a null Pattern, so their Descriptor is "random" and never a stale
        // hex string.
        return new ErasePassViewModel
        {
            Kind    = kind,
            Pattern = kind == ErasePassKind.Pattern ? descriptor : null,
        };
    }

    /// <summary>newly created pass (Pattern 0x00 or Random).</summary>
    public static ErasePassViewModel Of(ErasePassKind kind) => kind switch
    {
        ErasePassKind.Pattern => new ErasePassViewModel(),
        ErasePassKind.Random  => new ErasePassViewModel { Kind = ErasePassKind.Random, Pattern = null },
        _ => throw new ArgumentOutOfRangeException(
                nameof(kind), kind, "Only Pattern and Random passes are editable."),
    };
}
