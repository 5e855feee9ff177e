/*
 * Holds the editable erase plan for the UI. The plan is either one single-pass pattern or an
 * ordered list of write passes, taken from the Dod preset or from a user-edited custom list, with
 * an optional trailing verify pass. Load restores an ErasePlanSelection under the _isRestoring
 * guard, and ToSelection writes one back out. Every change to the Passes collection rewires the
 * per-pass handlers, renumbers the rows and re-raises the derived properties. Switching away from
 * Custom stashes the current rows in _customDescriptors, so choosing Custom again restores them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.UI.Controls.OverwritePasses;

public partial class OverwritePassesViewModel : ObservableObject
{
    /// <summary>
    /// Besides re-raising every property derived from Mode, a change runs OnModeChanged, which
    /// refreshes the add and remove commands and raises PlanChanged.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditPasses), nameof(IsSinglePassSelected), nameof(IsMultiPassSelected), nameof(IsValid), nameof(SelectedMethod), nameof(MethodPassCountText), nameof(ShowsSinglePassError))]
    private ErasePlanMode _mode;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditPasses), nameof(IsDodSelected), nameof(IsCustomSelected), nameof(SelectedMethod))]
    private ErasePlanPreset _preset;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(MethodPassCountText))]
    private bool _verifyAfterErase;

    /// <summary>
    /// True only inside Load. While set, PlanChanged is not raised, OnPresetChanging skips the
    /// custom-list stash and OnPresetChanged skips the row rebuild, so Load can set properties in
    /// any order and rebuild the rows once.
    /// </summary>
    private bool _isRestoring;
    /// <summary>
    /// Set while SetPasses clears and refills Passes, so the Clear and each Add do not raise
    /// PlanChanged one at a time.
    /// </summary>
    private bool _isRebuildingPasses;
    /// <summary>
    /// The remembered custom write passes, with verify descriptors stripped. The rows are built
    /// from it whenever the preset is not Dod, and ToSelection saves it while another preset is
    /// showing.
    /// </summary>
    private IReadOnlyList<string> _customDescriptors = WritePassesOf(ErasePlan.CustomDefaultDescriptors());

    public ObservableCollection<ErasePassViewModel> Passes { get; } = new();

    public ErasePassViewModel SinglePass { get; } = new();

    public IReadOnlyList<EraseMethodOption> Methods { get; } = EraseMethodOption.All();

    /// <summary>
    /// The getter returns the first option that matches the current Mode and Preset. The setter
    /// ignores null, keeps the current preset for options without one, and applies Preset before
    /// Mode, so the rows are rebuilt before OnModeChanged fires.
    /// </summary>
    public EraseMethodOption SelectedMethod
    {
        get => Methods.First(method => method.Matches(Mode, Preset));
        set
        {
            if (value is null)
            {
                return;
            }

            if (value.Preset is { } preset)
            {
                Preset = preset;
            }

            Mode = value.Mode;
        }
    }

    public bool CanEditPasses => IsMultiPassSelected && IsCustomSelected;

    public bool IsSinglePassSelected => Mode == ErasePlanMode.SinglePass;

    public bool IsMultiPassSelected => Mode == ErasePlanMode.MultiPass;

    public bool IsDodSelected => Preset == ErasePlanPreset.Dod;

    public bool IsCustomSelected => Preset == ErasePlanPreset.Custom;

    public int PassCount => Passes.Count;

    /// <summary>
    /// The verify row follows all write passes; for example, three passes put verify at 4.
    /// </summary>
    public int VerifyOrder => PassCount + 1;

    private int PlanPassCount => VerifyAfterErase ? PassCount + 1 : PassCount;

    /// <summary>
    /// Null in single-pass mode. Otherwise verify is counted as a pass: two write passes plus
    /// verify give 3 and use the format string, while one pass without verify uses the singular
    /// string.
    /// </summary>
    public string MethodPassCountText => IsSinglePassSelected
        ? null
        : PlanPassCount == 1 ? Str.Get("ErasePasses_CountOne") : Str.Get("ErasePasses_CountFormat", PlanPassCount);

    public bool ShowsSinglePassError => IsSinglePassSelected && SinglePass.ShowsError;

    /// <summary>
    /// In multi-pass mode an empty list is invalid even though All would be true on it.
    /// </summary>
    public bool IsValid => IsSinglePassSelected
        ? SinglePass.IsValid
        : Passes.Count > 0 && Passes.All(pass => pass.IsValid);

    public event EventHandler? PlanChanged;

    public event EventHandler<ErasePassViewModel>? ErrorRevealRequested;

    /// <summary>
    /// Handlers are wired before Load, so the rows Load adds get their PropertyChanged
    /// subscriptions through OnPassesChanged.
    /// </summary>
    public OverwritePassesViewModel()
    {
        Passes.CollectionChanged += OnPassesChanged;
        SinglePass.PropertyChanged += OnPassChanged;
        Load(ErasePlanSelection.Default());
    }

    public void Load(ErasePlanSelection selection)
    {
        _isRestoring = true;
        try
        {
            // A null or empty custom list falls back to the defaults. Verify entries are dropped
            // because verify is carried by VerifyAfterErase instead.
            _customDescriptors = WritePassesOf(selection.CustomPassDescriptors is { Count: > 0 }
                ? selection.CustomPassDescriptors
                : ErasePlan.CustomDefaultDescriptors());
            SinglePass.Pattern = selection.SinglePassPattern ?? "00";
            VerifyAfterErase = selection.IncludesVerifyPass;
            Preset = selection.Preset;
            Mode = selection.Mode;

            // OnPresetChanged skipped the rebuild while restoring, so the rows are built here
            // once, from the preset just set.
            SetPasses(DescriptorsOf(Preset));
        }
        finally
        {
            _isRestoring = false;
        }
    }

    /// <summary>
    /// Saves the live rows when Custom is showing and the stashed list otherwise, so a Dod
    /// selection still carries the user's custom passes. A verify tail is appended when enabled.
    /// </summary>
    public ErasePlanSelection ToSelection() => new()
    {
        Mode = Mode,
        SinglePassPattern = SinglePass.Pattern,
        Preset = Preset,
        CustomPassDescriptors = WithVerifyTail(IsCustomSelected ? ToPassDescriptors() : _customDescriptors)
    };

    public IReadOnlyList<string> ToDescriptors() => ToSelection().Descriptors;

    /// <summary>
    /// Ends editing on every row first. Then it raises ErrorRevealRequested for the first row with
    /// HasError, which is the single pass in single-pass mode; nothing is raised if there is no
    /// error.
    /// </summary>
    public void RevealFirstError()
    {
        SinglePass.IsEditing = false;
        foreach (var pass in Passes)
        {
            pass.IsEditing = false;
        }

        if (FirstInvalidPass() is { } invalid)
        {
            ErrorRevealRequested?.Invoke(this, invalid);
        }
    }

    [RelayCommand(CanExecute = nameof(CanRemovePass))]
    private void RemovePass(ErasePassViewModel pass)
    {
        // Keeps at least one row: removal is allowed only while two or more rows exist.
        if (!CanRemovePass(pass))
        {
            return;
        }

        Passes.Remove(pass);
    }

    [RelayCommand(CanExecute = nameof(CanAddPass))]
    private void AddPass()
    {
        if (!CanAddPass())
        {
            return;
        }

        Passes.Add(ErasePassViewModel.Of(ErasePassKind.Pattern));
    }

    /// Reorders the row at <paramref name="fromIndex"/> onto <paramref name="toIndex"/>.
    public void MovePass(int fromIndex, int toIndex)
    {
        // Does nothing unless the passes are editable, and ignores out-of-range indices instead of
        // throwing. Move raises CollectionChanged, so OnPassesChanged renumbers the rows.
        if (!CanEditPasses || fromIndex == toIndex)
        {
            return;
        }

        if (fromIndex < 0 || fromIndex >= Passes.Count || toIndex < 0 || toIndex >= Passes.Count)
        {
            return;
        }

        Passes.Move(fromIndex, toIndex);
    }

    /// <summary>
    /// The custom list is capped at 35 rows. Both checks require CanEditPasses, so Dod rows and
    /// single-pass mode cannot be grown or shrunk.
    /// </summary>
    private bool CanAddPass() => CanEditPasses && Passes.Count < 35;

    private bool CanRemovePass(ErasePassViewModel? pass) => CanEditPasses && Passes.Count > 1;

    private ErasePassViewModel? FirstInvalidPass() => IsSinglePassSelected
        ? (SinglePass.HasError ? SinglePass : null)
        : Passes.FirstOrDefault(pass => pass.HasError);

    private IReadOnlyList<string> ToPassDescriptors() => Passes.Select(pass => pass.Descriptor).ToArray();

    private static IReadOnlyList<string> WritePassesOf(IReadOnlyList<string> descriptors) => descriptors.Where(descriptor => !ErasePlan.IsVerify(descriptor)).ToArray();

    /// Appends the verify pass when <see cref="VerifyAfterErase"/> is on.
    private IReadOnlyList<string> WithVerifyTail(IReadOnlyList<string> writePasses) => VerifyAfterErase
        ? writePasses.Append("verify").ToArray()
        : writePasses;

    private IReadOnlyList<string> DescriptorsOf(ErasePlanPreset preset) => preset == ErasePlanPreset.Dod
        ? WritePassesOf(ErasePlan.DodDescriptors())
        : _customDescriptors;

    private void SetPasses(IReadOnlyList<string> writePasses)
    {
        // Old handlers are detached here because Clear raises a Reset event with no OldItems, so
        // OnPassesChanged cannot unsubscribe them.
        _isRebuildingPasses = true;
        try
        {
            foreach (var oldPass in Passes)
            {
                oldPass.PropertyChanged -= OnPassChanged;
            }

            Passes.Clear();
            foreach (var descriptor in writePasses)
            {
                Passes.Add(ErasePassViewModel.FromDescriptor(descriptor));
            }
        }
        finally
        {
            _isRebuildingPasses = false;
        }
    }

    private void OnPassesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // For a Move the same item appears in both OldItems and NewItems, so it is unsubscribed
        // and then resubscribed, leaving exactly one handler.
        foreach (ErasePassViewModel pass in e.OldItems ?? Array.Empty<ErasePassViewModel>())
        {
            pass.PropertyChanged -= OnPassChanged;
        }

        foreach (ErasePassViewModel pass in e.NewItems ?? Array.Empty<ErasePassViewModel>())
        {
            pass.PropertyChanged += OnPassChanged;
        }

        // Orders restart at 1 after every change; moving the third row to the front gives the new
        // sequence 1, 2, 3.
        RenumberPasses();
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(PassCount));
        OnPropertyChanged(nameof(VerifyOrder));
        OnPropertyChanged(nameof(MethodPassCountText));
        NotifyPassCommands();
        if (!_isRebuildingPasses)
        {
            RaisePlanChanged();
        }
    }

    private void RenumberPasses()
    {
        for (var i = 0; i < Passes.Count; i++)
        {
            Passes[i].Order = i + 1;
        }
    }

    private void OnPassChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(ShowsSinglePassError));
        // Only Pattern or Kind edits count as plan changes. Any other property change only
        // refreshes the validity flags.
        if (e.PropertyName is nameof(ErasePassViewModel.Pattern) or nameof(ErasePassViewModel.Kind))
        {
            RaisePlanChanged();
        }
    }

    private void NotifyPassCommands()
    {
        AddPassCommand.NotifyCanExecuteChanged();
        RemovePassCommand.NotifyCanExecuteChanged();
    }

    private void RaisePlanChanged()
    {
        if (_isRestoring)
        {
            return;
        }

        PlanChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnModeChanged(ErasePlanMode value)
    {
        NotifyPassCommands();
        RaisePlanChanged();
    }

    partial void OnPresetChanging(ErasePlanPreset value)
    {
        // The rows are stashed while Custom is still showing. For example, going from Custom to
        // Dod saves the edited rows, and going back to Custom rebuilds from them.
        if (!_isRestoring && IsCustomSelected && value != ErasePlanPreset.Custom)
        {
            _customDescriptors = ToPassDescriptors();
        }
    }

    partial void OnPresetChanged(ErasePlanPreset value)
    {
        // The rebuild is skipped while restoring because Load calls SetPasses itself after Mode is
        // set.
        if (!_isRestoring)
        {
            SetPasses(DescriptorsOf(value));
        }

        NotifyPassCommands();
        RaisePlanChanged();
    }

    partial void OnVerifyAfterEraseChanged(bool value)
    {
        if (!_isRestoring)
        {
            RaisePlanChanged();
        }
    }
}
