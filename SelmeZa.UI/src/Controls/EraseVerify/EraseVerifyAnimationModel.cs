/*
 * Keeps the current frame of a timed erase-and-verify animation and derives display text from it.
 * ShowAt(seconds) looks up the frame for that time, sets IsFinished from 9.8 seconds on, and
 * pushes the frame's stage into every step model so their state flags follow. The Restart command
 * only raises RestartRequested; resetting the time is left to whoever handles the event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using System;
using System.Collections.Generic;

namespace SelmeZa.UI.Controls.EraseVerify;

public partial class EraseVerifyAnimationModel : ObservableObject
{
    /// <summary>
    /// Starts with the time-zero frame so Phase, Counter and IsDone have values before ShowAt is
    /// first called; each new Frame re-raises change notices for all three.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(Phase),
        nameof(Counter),
        nameof(IsDone))]
    EraseVerifyFrame __Frame = EraseVerifyTimeline.At(0);

    [ObservableProperty]
    bool __IsFinished;

    public IReadOnlyList<EraseVerifyStepModel> Steps { get; } =
    [
        new(EraseVerifyStage.Before, StringConstants.EraseVerifyInfo_StepWrite),
        new(EraseVerifyStage.Erase, StringConstants.EraseVerifyInfo_StepErase),
        new(EraseVerifyStage.After, StringConstants.EraseVerifyInfo_StepCheck)
    ];

    public string Phase => Frame.Stage switch
    {
        EraseVerifyStage.Before => Str.Get("EraseVerifyInfo_PhaseBefore", 10),
        EraseVerifyStage.Erase => StringConstants.EraseVerifyInfo_PhaseErase,
        EraseVerifyStage.After => StringConstants.EraseVerifyInfo_PhaseAfter,
        _ => StringConstants.EraseVerifyInfo_PhaseDone
    };

    /// <summary>
    /// The Erase stage shows a percent with no decimals (42.6 gives "43%"); every other stage shows
    /// BlocksDone against the fixed 10.
    /// </summary>
    public string Counter => Frame.Stage == EraseVerifyStage.Erase
        ? $"{Frame.ErasePercent:0}%"
        : Str.Get("EraseVerifyInfo_BlockCounter", Frame.BlocksDone, 10);

    public bool IsDone => Frame.Stage == EraseVerifyStage.Done;

    public void ShowAt(double seconds)
    {
        Frame = EraseVerifyTimeline.At(seconds);
        IsFinished = seconds >= 9.8;
        foreach (var step in Steps)
        {
            step.Current = Frame.Stage;
        }
    }

    public event EventHandler? RestartRequested;

    [RelayCommand]
    void Restart()
        => RestartRequested?.Invoke(this, EventArgs.Empty);
}
