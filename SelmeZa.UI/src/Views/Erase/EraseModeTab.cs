using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SelmeZa.UI.Views.Erase;

public partial class EraseModeTab : ObservableObject
{
    /// <summary>
    /// Note is observable and settable, unlike Title, so the tab's note can change after
    /// construction and bindings will refresh.
    /// </summary>
    [ObservableProperty] private string? _Note;

    /// <summary>
    /// Per-tab risk note. A warning is shown when a title or details are set.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarning))] private string? _WarningTitle;
    /// <summary>
    /// Both warning fields notify HasWarning, so a warning appears when either one is set and hides
    /// only when both are null or empty.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarning))] private string? _WarningDetails;
    [ObservableProperty] private string? _WarningLink;

    /// <summary>
    /// Recommendation hint for the tab; shown when not empty.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarningHint))] private string? _WarningHint;

    /// <summary>
    /// IsSelected and AnimatesLine are separate flags, so a tab can be selected without its
    /// underline animating.
    /// </summary>
    [ObservableProperty] private bool _IsSelected;

    /// <summary>True while the underline indicator should animate.</summary>
    [ObservableProperty] private bool _AnimatesLine;

    /// <summary>
    /// Options is taken as given and never replaced, so FirstSelectableOption always scans this
    /// same list.
    /// </summary>
    public EraseModeTab(EraseModeFamily family, string title, string note,
                        IReadOnlyList<EraseModeOption> options)
    {
        Family  = family;
        Title   = title;
        Note    = note;
        Options = options;
    }

    public EraseModeFamily              Family  { get; }
    public string                       Title   { get; }
    public IReadOnlyList<EraseModeOption> Options { get; }

    public bool HasWarning     => !string.IsNullOrEmpty(WarningTitle) || !string.IsNullOrEmpty(WarningDetails);
    public bool HasWarningHint => !string.IsNullOrEmpty(WarningHint);

    /// <summary>
    /// Derived from the fixed Family, so it never changes and raises no change notification.
    /// </summary>
    public bool IsOverwrite => Family == EraseModeFamily.Overwrite;

    /// <summary>
    /// Option that was active when the user last left this tab.
    /// </summary>
    public EraseModeOption? LastOption { get; set; }

    /// <summary>Command that picks an option within the tab.</summary>
    public ICommand? SelectCommand { get; set; }

    /// <summary>
    /// First selectable option of the tab, or null when none is selectable.
    /// </summary>
    public EraseModeOption? FirstSelectableOption =>
        Options.FirstOrDefault(o => o.IsSelectable);
}
