using CommunityToolkit.Mvvm.ComponentModel;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// One labeled way through the long-operation flow, with its own title and a step-by-step trail.
/// </summary>
public partial class GuideOption : ObservableObject
{
    private readonly string __Label;
    private readonly string __Title;
    private readonly string __BestWhen;

    /// <param name="label">The "Option A" marker shown on the option.</param>
    /// <param name="title">The direction this way goes in.</param>
    /// <param name="bestWhen">One-line "when to pick this" hint.</param>
    public GuideOption(string label, string title, string bestWhen)
    {
        __Label = label;
        __Title = title;
        __BestWhen = bestWhen;
        // Collections start empty rather than null so the Has* checks never throw unless an
        // initializer sets null.
        Terms = [];
        Steps = [];
        KeepInMind = [];
    }

    public string Label => __Label;

    public string Title => __Title;

    public string BestWhen => __BestWhen;

    /// <summary>
    /// The caption shown above the option's body.
    /// </summary>
    public string DescriptionHeader { get; init; }

    public string Description { get; init; }

    public string Need { get; init; }

    /// <summary>
    /// Terms explained for this option's <see cref="Description"/> and step texts.
    /// </summary>
    public IReadOnlyList<GuideTerm> Terms { get; init; }

    /// <summary>A <see cref="GuideOption"/> without a step trail leaves this empty.</summary>
    public IReadOnlyList<GuideStep> Steps { get; init; }

    public IReadOnlyList<string> KeepInMind { get; init; }

    /// <summary>
    /// Count is read live, so an initializer that replaces the list still gives the right answer.
    /// </summary>
    public bool HasTerms => Terms.Count > 0;

    public bool HasSteps => Steps.Count > 0;

    public bool HasKeepInMind => KeepInMind.Count > 0;

    /// <summary>
    /// Whether this option's body is shown expanded.
    /// </summary>
    [ObservableProperty]
    private bool __IsExpanded;
}
