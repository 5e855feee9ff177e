/*
 * One numbered step indicator whose active, done and pending flags compare the current stage with
 * its own by enum order; setting Current re-notifies all three.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Properties;

namespace SelmeZa.UI.Controls.EraseVerify;


public partial class EraseVerifyStepModel(EraseVerifyStage stage, string label) : ObservableObject
{
    readonly EraseVerifyStage __Stage = stage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsActive))]
    [NotifyPropertyChangedFor(nameof(IsDone))]
    [NotifyPropertyChangedFor(nameof(IsPending))]
    EraseVerifyStage __Current;

    public string Number => ((int)__Stage + 1).ToString();
    public string Label { get; } = label;
    /// <summary>
    /// Every stage after the first (value 0) gets a connecting line.
    /// </summary>
    public bool HasLine => (int)__Stage > 0;

    public bool IsActive => Current == __Stage;
    public bool IsDone => (int)Current > (int)__Stage;
    public bool IsPending => (int)Current < (int)__Stage;
}
