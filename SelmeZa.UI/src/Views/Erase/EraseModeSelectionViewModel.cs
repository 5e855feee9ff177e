using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Controls.OverwritePasses;

namespace SelmeZa.UI.Views.Erase;

/// <summary>
/// The erase window's mode controls: tabs that group the modes of one technology.
/// 
/// "Which modes appear, in what order and under which title" is a decision of this ViewModel's.
/// "How a tab is drawn", in the XAML.
/// </summary>
public partial class EraseModeSelectionViewModel : ObservableObject
{
    /// <summary>
    /// Used when the view model starts and when a saved pattern arrives empty.
    /// </summary>
    private const string DefaultSanitizePattern = "00";

    private readonly bool __IsRunningInWinPe;
    private readonly EraseModeTab __Overwrite;
    private readonly EraseModeTab __Sanitize;
    private readonly EraseModeTab __SecureErase;
    private readonly EraseModeTab __FormatNvm;
    private readonly EraseModeTab[] __All;

    // The device the options were last drawn for; the saved sanitize pattern is kept per device.
    private DeviceType __DeviceType;

    // The mode chosen last: selected again once the device's availability offers it.
    private EraseMode __RememberedMode;

    // Set while Select updates the options, so that their Chosen events are ignored.
    private bool __IsSyncing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AppliesRange))]
    private EraseModeTab? __SelectedTab;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Mode))]
    [NotifyPropertyChangedFor(nameof(AppliesRange))]
    private EraseModeOption? __SelectedOption;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsSanitizePatternError))]
    private bool __IsEditingSanitizePattern;

    [ObservableProperty]
    private bool __IsAvailabilityLoaded;

    /// <summary>
    /// Only these two device types keep a pattern; the keys decide which devices save and restore
    /// one.
    /// </summary>
    private readonly Dictionary<DeviceType, string> __SavedPatterns = new()
    {
        [DeviceType.Nvme] = DefaultSanitizePattern,
        [DeviceType.Sata] = DefaultSanitizePattern
    };

    public ObservableCollection<EraseModeTab> Tabs { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSanitizePatternValid))]
    [NotifyPropertyChangedFor(nameof(SanitizePatternError))]
    [NotifyPropertyChangedFor(nameof(ShowsSanitizePatternError))]
    private string __SanitizePattern = DefaultSanitizePattern;

    public EraseModeSelectionViewModel(OverwritePassesViewModel passes, bool isRunningInWinPe)
    {
        Passes = passes;
        __IsRunningInWinPe = isRunningInWinPe;
        __Overwrite = CreateOverwriteTab();
        __Sanitize = CreateSanitizeTab();
        __SecureErase = CreateSecureEraseTab();
        __FormatNvm = CreateFormatNvmTab();
        __All = [__Overwrite, __Sanitize, __SecureErase, __FormatNvm];

        foreach (var tab in __All)
        {
            // Each command captures its own tab, since the foreach variable is new on every
            // iteration.
            tab.SelectCommand = new RelayCommand(() => SelectTab(tab));

            foreach (var option in tab.Options)
            {
                // Handlers are attached once for the whole lifetime; the options are created here
                // and never replaced.
                option.Chosen += OnOptionChosen;
            }
        }

        // Starts with no device: only the overwrite tab is shown and the options carry their
        // device-neutral titles, before anything is selected.
        Apply(DeviceType.Unknown, EraseAvailability.None);
        SelectDefault();
    }

    /// <summary>
    /// The pass settings of the overwrite mode; while they are invalid, <see cref="IsValid"/>
    /// holds back.
    /// </summary>
    public OverwritePassesViewModel Passes { get; }

    public bool HasSeveralTabs => Tabs.Count > 1;

    public event EventHandler? Changed;

    /// <summary>
    /// Raised when the sanitize pattern settles with a value other than the one already saved.
    /// What is persisted is a decision of the window that hosts this, not of this control.
    /// </summary>
    public event Action<DeviceType, string>? SanitizePatternSaved;

    /// <summary>
    /// Raised when the user chooses a mode, so that the next run opens with it.
    /// </summary>
    public event Action<EraseMode>? SelectedModeSaved;

    /// <summary>
    /// Raised by <see cref="ValidateNow"/> when the sanitize pattern is invalid, so that the
    /// host can bring its error into view.
    /// </summary>
    public event EventHandler? SanitizePatternErrorRevealRequested;

    /// <summary>
    /// The mode of the selected option; overwrite when none is selected.
    /// </summary>
    public EraseMode Mode => SelectedOption?.Mode ?? EraseMode.Overwrite;

    /// <summary>
    /// True when the overwrite tab is selected, or none is: only overwrite applies to a range.
    /// </summary>
    public bool AppliesRange => SelectedTab?.IsOverwrite ?? true;

    /// <summary>Passes through to the rules: the host window validates with the same verdict it will then enforce.</summary>
    public bool IsSanitizePatternValid => SanitizePatternRules.IsValid(SanitizePattern);

    /// <inheritdoc cref="SanitizePatternRules.ErrorOf"/>
    public string? SanitizePatternError => SanitizePatternRules.ErrorOf(SanitizePattern);

    /// <summary>
    /// True when the pattern is invalid and no longer being edited: the while-typing state is
    /// not marked as a mistake.
    /// </summary>
    public bool ShowsSanitizePatternError => !IsSanitizePatternValid && !IsEditingSanitizePattern;

    /// <summary>
    /// A mode other than overwrite is only ready once the device has answered: until then the
    /// window only knows what it travelled with.
    /// </summary>
    public bool IsModeReady =>
        SelectedOption is { } option
        && option.IsSelectable
        && (option.Mode == EraseMode.Overwrite || IsAvailabilityLoaded);

    /// <summary>
    /// True with a usable option: for overwrite, only with valid passes; for sanitize overwrite,
    /// only with the availability loaded and a valid pattern; for the rest, once the
    /// availability is loaded.
    /// </summary>
    public bool IsValid
    {
        get
        {
            // A missing option or one that cannot be selected is never valid, whatever the passes
            // or pattern say.
            if (SelectedOption is not { } option || !option.IsSelectable)
            {
                return false;
            }

            // Overwrite does not wait for availability; sanitize overwrite also needs the pattern,
            // and every other mode only needs the device to have answered.
            return option.Mode switch
            {
                EraseMode.Overwrite => Passes.IsValid,
                EraseMode.SanitizeOverwrite => IsAvailabilityLoaded && IsSanitizePatternValid,
                _ => IsAvailabilityLoaded
            };
        }
    }

    /// <summary>
    /// Closes the pending input and, with the pattern invalid, reveals its error. Meant to be
    /// called on an explicit request, which is all it takes for a half-typed mistake
    /// to land on screen.
    /// </summary>
    public bool ValidateNow()
    {
        // Ends editing first, so that ShowsSanitizePatternError can become true for the pattern
        // being checked.
        IsEditingSanitizePattern = false;

        // Only the error belonging to the selected mode is revealed; an invalid pattern stays
        // hidden while overwrite is selected.
        if (Mode == EraseMode.Overwrite && !Passes.IsValid)
        {
            Passes.RevealFirstError();
        }
        else if (Mode == EraseMode.SanitizeOverwrite && !IsSanitizePatternValid)
        {
            SanitizePatternErrorRevealRequested?.Invoke(this, EventArgs.Empty);
        }

        return IsValid;
    }

    /// <summary>
    /// Reads the remembered patterns. What arrives empty falls back to "00",
    /// so the window never starts without one.
    /// </summary>
    public void LoadSanitizePatterns(string? nvme, string? sata)
    {
        // Both entries are always overwritten. Null, empty or anything that normalizes to empty
        // becomes "00".
        __SavedPatterns[DeviceType.Nvme] = SavedOrDefault(nvme);
        __SavedPatterns[DeviceType.Sata] = SavedOrDefault(sata);

        // The pattern is shown for the current device; with no device or another type, the box
        // keeps what it had.
        ShowSavedPattern();
    }

    partial void OnSanitizePatternChanged(string value)
    {
        // A normalized value is assigned back and the handler returns; the assignment runs this
        // handler again with the settled value, and only that second pass saves and raises
        // Changed, so every input is saved once.
        var normalized = SanitizePatternRules.Normalize(value);

        if (normalized != value)
        {
            SanitizePattern = normalized;
            return;
        }

        SaveSanitizePattern(value);
        RaiseChanged();
    }

    private void SaveSanitizePattern(string value)
    {
        // Only NVMe and SATA have an entry, so with no device or any other type nothing is saved;
        // an unchanged value does not raise SanitizePatternSaved either.
        if (!__SavedPatterns.TryGetValue(__DeviceType, out var previous) || previous == value)
        {
            return;
        }

        __SavedPatterns[__DeviceType] = value;
        SanitizePatternSaved?.Invoke(__DeviceType, value);
    }

    private void ShowSavedPattern()
    {
        if (__SavedPatterns.TryGetValue(__DeviceType, out var saved))
        {
            SanitizePattern = saved;
        }
    }

    private static string SavedOrDefault(string? pattern)
    {
        var normalized = SanitizePatternRules.Normalize(pattern);

        // Normalizing comes first, so an input that normalizes to empty also gets "00".
        return string.IsNullOrEmpty(normalized) ? DefaultSanitizePattern : normalized;
    }

    /// <summary>Opens each window with the same mode preselected: overwrite, the first option.</summary>
    public void SelectDefault() => Select(__Overwrite.Options[0]);

    /// <summary>
    /// Back to the state before a drive was chosen: nothing under its own column,
    /// and the fallbacks back to what they mean without knowing the device.
    /// </summary>
    public void ShowNeutral()
    {
        StopLineAnimation();
        Apply(DeviceType.Unknown, EraseAvailability.None);
        // Reset after Apply, so the window treats the neutral state as not yet known and keeps
        // modes other than overwrite invalid.
        IsAvailabilityLoaded = false;
        SelectDefault();
    }

    /// <summary>
    /// The enablement of each mode is stale. Until <see cref="ApplyAvailability"/> runs again,
    /// <see cref="IsValid"/> holds back.
    /// </summary>
    public void Invalidate()
    {
        StopLineAnimation();
        // Only the flag changes; the options keep their last enablement until ApplyAvailability
        // runs, and RaiseChanged tells listeners IsValid has turned false.
        IsAvailabilityLoaded = false;
        RaiseChanged();
    }

    /// <summary>
    /// Remembers the mode to select once the device's availability is applied.
    /// </summary>
    public void RestoreMode(EraseMode? mode) => __RememberedMode = mode ?? EraseMode.Overwrite;

    /// <summary>
    /// Draws the options with what is known about the device, enables each mode with its support
    /// and selects the remembered mode when it is offered, or the default one otherwise.
    /// </summary>
    public void ApplyAvailability(DeviceType deviceType, EraseAvailability availability, bool isThroughAdapter = false)
    {
        StopLineAnimation();
        Apply(deviceType, availability, isThroughAdapter);
        // Set after Apply, so the modes other than overwrite only count as valid once their
        // enablement reflects this device.
        IsAvailabilityLoaded = true;

        // Modes are looked up across all tabs, not only the shown ones, so a mode remembered from
        // another device type is found and then rejected by the visibility check below.
        var remembered = __All.SelectMany(tab => tab.Options).FirstOrDefault(option => option.Mode == __RememberedMode);

        // The remembered option must be selectable and sit on a visible tab; a SATA-only mode
        // remembered while an NVMe drive is chosen falls back to the default.
        if (remembered is not null && remembered.IsSelectable && Tabs.Any(tab => tab.Options.Contains(remembered)))
        {
            Select(remembered);
            return;
        }

        SelectDefault();
    }

    private void SaveSelectedMode()
    {
        if (SelectedOption is null)
        {
            return;
        }

        __RememberedMode = SelectedOption.Mode;
        SelectedModeSaved?.Invoke(SelectedOption.Mode);
    }

    /// <summary>
    /// What arrived from before was drawn in its own time and is not reused: the new course
    /// is measured once the device is known.
    /// </summary>
    private void StopLineAnimation()
    {
        foreach (var tab in __All)
        {
            // Turned off before the device is known; SelectTab turns it on again only for a tab
            // being opened.
            tab.AnimatesLine = false;
        }
    }

    /// <summary>
    /// Recalculates titles, descriptions and support of each option according to the device,
    /// and the tabs it shows.
    /// </summary>
    private void Apply(DeviceType deviceType, EraseAvailability availability, bool isThroughAdapter = false)
    {
        foreach (var tab in __All)
        {
            foreach (var option in tab.Options)
            {
                option.Title = TitleOf(option, deviceType);
                option.Description = DescriptionOf(option, deviceType);
                ApplySupport(option, availability.Of(option.Mode), deviceType, isThroughAdapter);
            }
        }

        // The sanitize tab's note and warning are replaced on every Apply, so the SATA texts never
        // stay after switching to another device.
        __Sanitize.Note = SanitizeNoteOf(deviceType);
        __Sanitize.WarningTitle = SanitizeWarningTitleOf(deviceType);
        __Sanitize.WarningHint = SanitizeWarningDetailsOf(deviceType);

        SyncTabs(deviceType);

        // The device type is stored before ShowSavedPattern, which reads the pattern of the new
        // device. Any change of pattern this causes is compared against the same device's saved
        // value and is not saved again.
        __DeviceType = deviceType;
        ShowSavedPattern();
    }

    /// <summary>
    /// An unconfirmed support counts as available -the controller is not refusing, it just didn't say-,
    /// but such options are flagged with <see cref="EraseModeOption.RequiresDirectConnection"/>.
    /// </summary>
    private void ApplySupport(
        EraseModeOption option,
        EraseModeSupport support,
        DeviceType deviceType,
        bool isThroughAdapter)
    {
        // Overwrite works on every device and is never gated by availability, so its state is left
        // unchanged.
        if (option.Mode == EraseMode.Overwrite)
        {
            return;
        }

        var unknown = support.Reason == EraseUnavailableReason.PermissionRequired;

        option.DeviceType = deviceType;
        // An unconfirmed support stays enabled; the option is then flagged as requiring a direct
        // connection instead of being disabled.
        option.IsEnabled = support.IsSupported || unknown;
        option.DisabledReason = option.IsEnabled ? null : DisabledReasonOf(support.Reason);
        option.DisabledHint = option.IsEnabled ? null : NotSupportedHintOf(support.Reason, isThroughAdapter);
        // The WinPE requirement is flagged only when the mode is supported and the program is not
        // already running in WinPE.
        option.RequiresWinPe = support.IsSupported && support.RequiresWinPe && !__IsRunningInWinPe;
        option.RequiresDirectConnection = unknown;
    }

    /// <summary>What <see cref="EraseModeOption.DisabledReason"/> shows for each reason of not being there.</summary>
    private static string DisabledReasonOf(EraseUnavailableReason reason) => reason switch
    {
        EraseUnavailableReason.Unreadable => StringConstants.EraseMode_Unavailable_Unknown,
        EraseUnavailableReason.BlockedByBridge => StringConstants.EraseMode_Unavailable_BlockedByUsb,
        _ => StringConstants.EraseMode_Unavailable_NotSupported
    };

    /// <summary>
    /// What <see cref="EraseModeOption.DisabledHint"/> shows under the title, one line for each reason.
    ///
    /// "Withheld by the adapter" and "Not supported" are <b>different</b> proven facts, and
    /// "Unknown" is the absence of one: each says what it does and does not mean.
    /// </summary>
    private static string NotSupportedHintOf(EraseUnavailableReason reason, bool isThroughAdapter) => reason switch
    {
        EraseUnavailableReason.Unreadable => isThroughAdapter
            ? StringConstants.EraseMode_Unavailable_NotSupportedThroughAdapterHint
            : StringConstants.EraseMode_Unavailable_UnreadableHint,
        EraseUnavailableReason.BlockedByBridge => StringConstants.EraseMode_Unavailable_BlockedByAdapterHint,
        _ => StringConstants.EraseMode_Unavailable_NotSupportedHint
    };

    private void SyncTabs(DeviceType deviceType)
    {
        // Overwrite is always the first tab; the device type only appends tabs after it, and any
        // type other than NVMe and SATA shows overwrite alone.
        var tabs = new List<EraseModeTab> { __Overwrite };

        switch (deviceType)
        {
            case DeviceType.Nvme:
                tabs.Add(__FormatNvm);
                tabs.Add(__Sanitize);
                break;
            case DeviceType.Sata:
                tabs.Add(__SecureErase);
                tabs.Add(__Sanitize);
                break;
        }

        // Rebuilding an identical list would clear and refill the collection, which redraws the
        // tabs and drops their state; an unchanged set is skipped.
        if (Tabs.SequenceEqual(tabs))
        {
            return;
        }

        Tabs.Clear();

        foreach (var tab in tabs)
        {
            Tabs.Add(tab);
        }

        OnPropertyChanged(nameof(HasSeveralTabs));
    }

    private void SelectTab(EraseModeTab tab)
    {
        // Read before Select, which marks the tab as selected; after that the check could no
        // longer tell whether the tab was opening.
        var growing = !tab.IsSelected;

        // Each tab opens with its last chosen option, or else its first selectable one.
        // The options of the other tabs are cleared, so that there is never more than one
        // chosen across all the tabs.
        Select(tab, tab.LastOption is { IsSelectable: true } lastOption ? lastOption : tab.FirstSelectableOption);

        // Only when it is opening.
        tab.AnimatesLine = growing;
        // Only selections made by the user are saved; Select itself does not save, so the default
        // selections from ApplyAvailability and ShowNeutral never overwrite the remembered mode.
        SaveSelectedMode();
    }

    private void OnOptionChosen(EraseModeOption option)
    {
        if (__IsSyncing)
        {
            return;
        }

        if (option.IsSelectable)
        {
            Select(option);
            SaveSelectedMode();
            return;
        }

        // An option that cannot be chosen does not stay checked.
        option.IsSelected = false;
    }

    private void Select(EraseModeOption option)
    {
        // The parameter is not nullable, but the guard still returns without selecting anything
        // when a null arrives.
        if (option is null)
        {
            return;
        }

        // Select(option) looks up the owning tab with First, so the option must belong to one of
        // the four tabs in __All; an option from anywhere else throws instead of being ignored.
        Select(__All.First(it => it.Options.Contains(option)), option);
    }

    private void Select(EraseModeTab tab, EraseModeOption? option)
    {
        // Setting IsSelected on the options raises their Chosen events; the flag makes
        // OnOptionChosen skip them, so Select does not re-enter itself or save a mode the user
        // never picked.
        __IsSyncing = true;

        try
        {
            foreach (var each in __All)
            {
                each.AnimatesLine = false;
                each.IsSelected = each == tab;

                foreach (var it in each.Options)
                {
                    it.IsSelected = it == option;
                }
            }

            if (option is not null)
            {
                tab.LastOption = option;
            }

            SelectedTab = tab;
            SelectedOption = option;
        }
        finally
        {
            __IsSyncing = false;
        }

        // Raised after the flag is cleared, once SelectedTab and SelectedOption hold their final
        // values, so listeners never see a half-updated selection.
        RaiseChanged();
    }

    private void RaiseChanged()
    {
        OnPropertyChanged(nameof(IsValid));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only the sanitize name depends on the device: the others are identical on any unit.
    /// </summary>
    private static string TitleOf(EraseModeOption option, DeviceType deviceType) =>
        option.Mode == EraseMode.SanitizeCrypto
            ? SanitizeAction.CryptoErase.GetName(deviceType)
            : option.DefaultTitle;

    /// <summary>The sanitize tab hints with different expectations on each device.</summary>
    private static string SanitizeNoteOf(DeviceType deviceType) => deviceType switch
    {
        DeviceType.Sata => StringConstants.EraseMode_Note_SanitizeSata,
        _ => StringConstants.EraseMode_Note_Sanitize
    };

    /// <summary>The sanitize warning differs on SATA.</summary>
    private static string SanitizeWarningTitleOf(DeviceType deviceType) => deviceType switch
    {
        DeviceType.Sata => StringConstants.EraseMode_SanitizeWarningSata,
        _ => StringConstants.EraseMode_SanitizeWarning
    };

    /// <inheritdoc cref="SanitizeWarningTitleOf"/>
    private static string SanitizeWarningDetailsOf(DeviceType deviceType) => deviceType switch
    {
        DeviceType.Sata => StringConstants.EraseMode_SanitizeWarningDetailsSata,
        _ => StringConstants.EraseMode_SanitizeWarningDetails
    };

    /// <summary>
    /// The sanitize descriptions differ on SATA, so they are re-selected according to the device
    /// like the title; the other options keep their own.
    /// </summary>
    private static string DescriptionOf(EraseModeOption option, DeviceType deviceType)
    {
        var sata = deviceType == DeviceType.Sata;

        return option.Mode switch
        {
            EraseMode.SanitizeCrypto => sata
                ? StringConstants.EraseMode_Desc_SanitizeCryptoSata
                : StringConstants.EraseMode_Desc_SanitizeCrypto,
            EraseMode.SanitizeBlock => sata
                ? StringConstants.EraseMode_Desc_SanitizeBlockSata
                : StringConstants.EraseMode_Desc_SanitizeBlock,
            EraseMode.SanitizeOverwrite => sata
                ? StringConstants.EraseMode_Desc_SanitizeOverwriteSata
                : StringConstants.EraseMode_Desc_SanitizeOverwrite,
            _ => option.Description
        };
    }

    // The tabs' content lives here, not in the XAML: tabs and their options
    // are one decision.

    /// <summary>The always-visible first tab: overwrite in N passes.</summary>
    private static EraseModeTab CreateOverwriteTab() => new(
        EraseModeFamily.Overwrite,
        StringConstants.EraseMode_Overwrite,
        StringConstants.EraseMode_Note_Overwrite,
        [new EraseModeOption(EraseMode.Overwrite, StringConstants.EraseMode_Overwrite, StringConstants.EraseMode_Note_Overwrite)]);

    /// <summary>
    /// Sanitize groups one option per technology: block erase, cryptographic erase
    /// and overwrite.
    /// </summary>
    private static EraseModeTab CreateSanitizeTab() => new(
        EraseModeFamily.Sanitize,
        StringConstants.EraseMode_Sanitize,
        StringConstants.EraseMode_Note_Sanitize,
        [
            new EraseModeOption(
                EraseMode.SanitizeBlock,
                StringConstants.EraseMode_BlockErase,
                StringConstants.EraseMode_Desc_SanitizeBlock),
            new EraseModeOption(
                EraseMode.SanitizeCrypto,
                StringConstants.EraseMode_CryptoErase,
                StringConstants.EraseMode_Desc_SanitizeCrypto),
            new EraseModeOption(
                EraseMode.SanitizeOverwrite,
                StringConstants.DriveDetails_Overwrite,
                StringConstants.EraseMode_Desc_SanitizeOverwrite)
        ])
    {
        WarningTitle = StringConstants.EraseMode_SanitizeWarning,
        WarningHint = StringConstants.EraseMode_SanitizeWarningDetails
    };

    /// <summary>
    /// The SATA-only tab: normal and enhanced secure erase.
    /// </summary>
    private static EraseModeTab CreateSecureEraseTab() => new(
        EraseModeFamily.SecureErase,
        StringConstants.EraseMode_SecureEraseTab,
        StringConstants.EraseMode_Note_SecureErase,
        [
            new EraseModeOption(
                EraseMode.SecureErase,
                StringConstants.SecureEraseMode_Normal,
                StringConstants.EraseMode_Desc_NormalErase),
            new EraseModeOption(
                EraseMode.SecureEraseEnhanced,
                StringConstants.SecureEraseMode_Enhanced,
                StringConstants.EraseMode_Desc_EnhancedErase)
        ])
    {
        WarningTitle = StringConstants.EraseMode_SecureEraseStopWarning,
        WarningHint = StringConstants.EraseMode_SecureEraseStopWarningDetails,
        WarningDetails = StringConstants.EraseMode_SecureEraseWarning + " ",
        WarningLink = StringConstants.EraseMode_LearnMore
    };

    /// <summary>The NVME-exclusive tab: resets the namespace at the controller level.</summary>
    private static EraseModeTab CreateFormatNvmTab() => new(
        EraseModeFamily.FormatNvm,
        StringConstants.EraseMode_FormatNvm,
        StringConstants.EraseMode_Note_FormatNvm,
        [
            new EraseModeOption(
                EraseMode.FormatNvm,
                StringConstants.EraseMode_UserDataErase,
                StringConstants.EraseMode_Desc_UserDataErase),
            new EraseModeOption(
                EraseMode.FormatNvmCrypto,
                StringConstants.EraseMode_CryptographicErase,
                StringConstants.EraseMode_Desc_CryptographicErase)
        ])
    {
        WarningTitle = StringConstants.EraseMode_FormatNvmWarning,
        WarningHint = StringConstants.EraseMode_FormatNvmWarningDetails
    };
}
