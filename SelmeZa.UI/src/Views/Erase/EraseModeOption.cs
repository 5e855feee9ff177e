using System;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Domain.Enums;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseModeOption : ObservableObject
{
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// A disabled option with a null or empty reason shows no status line and no static chip.
    /// HasStatus and HasStaticChip both test for an empty string.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    private string? _disabledReason;

    [ObservableProperty]
    private string? _disabledHint;

    [ObservableProperty]
    private DeviceType _deviceType;

    /// <summary>
    /// RequiresDirectConnection is checked before RequiresWinPe in StatusText, so when both are set
    /// the status line shows the USB message. The link still shows, because it depends only on
    /// IsBlocked.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBlocked))]
    [NotifyPropertyChangedFor(nameof(IsSelectable))]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusLink))]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    [NotifyPropertyChangedFor(nameof(HasStatusLink))]
    private bool _requiresWinPe;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBlocked))]
    [NotifyPropertyChangedFor(nameof(IsSelectable))]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusLink))]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    [NotifyPropertyChangedFor(nameof(HasStatusLink))]
    private bool _requiresDirectConnection;

    /// <summary>
    /// A disabled option takes precedence over a blocked one. StatusText, StatusLink and the chip
    /// texts all check IsDisabled first, so an option that is both disabled and blocked shows only
    /// its DisabledReason and no unlock link.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDisabled))]
    [NotifyPropertyChangedFor(nameof(IsSelectable))]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusLink))]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    [NotifyPropertyChangedFor(nameof(HasStatusLink))]
    private bool _isEnabled = true;

    public event Action<EraseModeOption>? Chosen;

    public EraseModeOption(EraseMode mode, string title, string description)
    {
        Mode = mode;
        // The constructor stores the title twice so that Title can be changed later while
        // DefaultTitle keeps the constructor's value.
        DefaultTitle = title;
        Title = title;
        Description = description;
    }

    public EraseMode Mode { get; }

    /// <summary>
    /// The option's original title, as passed to the constructor.
    /// </summary>
    public string DefaultTitle { get; }

    /// <summary>
    /// True only for the Pattern mode.
    /// </summary>
    public bool ShowsPattern => Mode == EraseMode.SanitizeOverwrite;

    /// <summary>Inverse of IsEnabled, for data binding.</summary>
    public bool IsDisabled => !IsEnabled;

    /// <summary>
    /// Whether this option is blocked by a WinPE or direct-connection requirement.
    /// </summary>
    public bool IsBlocked => RequiresWinPe || RequiresDirectConnection;

    /// <summary>
    /// Whether this mode is a Secure Erase variant.
    /// </summary>
    public bool IsWinPeOnly => Mode.IsSecureErase();

    /// <summary>
    /// Whether the user can actually pick this mode right now — neither disabled nor
    /// blocked.
    /// </summary>
    public bool IsSelectable => IsEnabled && !IsBlocked;

    /// <summary>
    /// Plain-text status line. The tappable "unlock path" tail lives in
    /// <see cref="StatusLink"/>.
    /// </summary>
    public string? StatusText => IsDisabled
        ? DisabledReason
        : RequiresDirectConnection ? StringConstants.EraseMode_Status_UsbBlocks
        : RequiresWinPe && IsWinPeOnly ? StringConstants.EraseMode_Status_WindowsBlocksOneWay
        : RequiresWinPe ? StringConstants.EraseMode_Status_WindowsBlocks
        : null;

    /// <summary>
    /// The tappable unlock-path portion of the status line, for blocked options only.
    /// </summary>
    public string? StatusLink => IsDisabled
        ? null
        : IsBlocked ? StringConstants.EraseMode_Status_WindowsBlocksLink
        : null;

    /// <summary>
    /// Whether there is a status line to show.
    /// </summary>
    public bool HasStatus => !string.IsNullOrEmpty(StatusText);

    /// <summary>True once <see cref="StatusLink"/> has a value.</summary>
    public bool HasStatusLink => !string.IsNullOrEmpty(StatusLink);

    /// <summary>The chip's text: the reason it's unavailable while disabled, or the
    /// "How to unlock" link for a blocked option.</summary>
    public string? ChipText => IsDisabled ? DisabledReason : IsBlocked ? StringConstants.EraseMode_Chip_HowToUnlock : null;

    /// <summary>
    /// The longer explanation beside the chip: <see cref="DisabledHint"/> while disabled,
    /// the status line while blocked, otherwise null.
    /// </summary>
    public string? Hint => IsDisabled ? DisabledHint : IsBlocked ? StatusText : null;

    /// <summary>
    /// Whether the tappable chip shows — only while blocked and not disabled.
    /// </summary>
    public bool HasChipAction => !IsDisabled && IsBlocked;

    /// <summary>Whether the static (non-tappable) chip shows — only for a disabled
    /// option that has a reason.</summary>
    public bool HasStaticChip => IsDisabled && !string.IsNullOrEmpty(DisabledReason);

    /// <summary>
    /// Re-raise the chip-related properties when the enabled/blocked state or the
    /// reason/hint text changes.
    /// </summary>
    private void NotifyChipChanged()
    {
        // ChipText, Hint, HasChipAction and HasStaticChip carry no NotifyPropertyChangedFor
        // attributes, so every input they read must call this method from its change hook. A new
        // input to these properties needs a hook here too, or the chip will show stale text.
        OnPropertyChanged(nameof(ChipText));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(HasChipAction));
        OnPropertyChanged(nameof(HasStaticChip));
    }

    /// <summary>
    /// Raised only when the option becomes selected, not when deselected, so listeners can deselect
    /// the other options without each one firing again. Setting IsSelected to true when it already
    /// is true raises nothing, because the generated setter skips equal values.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        if (value) Chosen?.Invoke(this);
    }

    partial void OnIsEnabledChanged(bool value) => NotifyChipChanged();

    partial void OnDisabledReasonChanged(string? value) => NotifyChipChanged();

    partial void OnDisabledHintChanged(string? value) => NotifyChipChanged();

    /// <summary>
    /// Hint reads StatusText while the option is blocked, so a change in either requirement flag
    /// changes the hint as well as the chip.
    /// </summary>
    partial void OnRequiresWinPeChanged(bool value) => NotifyChipChanged();

    partial void OnRequiresDirectConnectionChanged(bool value) => NotifyChipChanged();
}
