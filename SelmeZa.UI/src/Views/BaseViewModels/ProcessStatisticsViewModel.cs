/*
 * Holds the observable state behind a process statistics panel: the CommunityToolkit source
 * generator turns each double-underscore field into a public property without the underscores and
 * raises change notifications. NotifyPropertyChangedFor ties raw values such as ProcessStatus,
 * Progress and the bad-sector counts to the computed flags the view binds to. Range changes are
 * reformatted into display strings through partial hooks, and CopyHash is exposed to the view as a
 * generated command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.BL.Erase.Check;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Views.BaseViewModels;

public partial class ProcessStatisticsViewModel : ObservableObject
{
    [ObservableProperty] private bool __IsBackupCompressed;

    [ObservableProperty] private bool __IsProgressSnapping;

    // Null = follow Progress.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayedProgress))]
    [NotifyPropertyChangedFor(nameof(IsProgressFollowed))]
    private double? __ProgressOverride;
    [ObservableProperty] private string __ProcessedBytes = "0";
    [ObservableProperty] private string __CompressedBytes = "0";
    /// <summary>
    /// Starts at -1 until a value is reported; with no override, DisplayedProgress shows this raw
    /// value, so 42 displays as 42 and an override of 100 displays as 100 whatever Progress holds.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayedProgress))]
    private int __Progress = -1;
    /// <summary>
    /// Defaults to true, so the no-progress hint stays hidden until a caller marks progress as
    /// unknown while the process is running.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsNoProgressHint))]
    private bool __IsProgressKnown = true;
    [ObservableProperty] private bool __IsIndeterminate;
    [ObservableProperty] private bool __IsPreparing = true;
    [ObservableProperty] private bool __IsFinishing;
    [ObservableProperty] private bool __IsPreprocessingPending;
    [ObservableProperty] private bool __ShowsTimeLeft;
    [ObservableProperty] private bool __ShowsElapsed;
    [ObservableProperty] private long __Speed;
    [ObservableProperty] private string __TimeLeft;
    [ObservableProperty] private string __OverEstimateText;
    [ObservableProperty] private string __TimeSpent;
    [ObservableProperty] private long __StartedAt;
    [ObservableProperty] private long __EndedAt;
    [ObservableProperty] private string __FailureReason;
    [ObservableProperty] private string __InfoMessage;

    /// <summary>
    /// May be null; ShowEraseCheck is false both when it is null and when its Status is null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowEraseCheck))]
    [NotifyPropertyChangedFor(nameof(ShowFailureReason))]
    [NotifyPropertyChangedFor(nameof(EraseCheckText))]
    [NotifyPropertyChangedFor(nameof(EraseCheckDetails))]
    private EraseCheckState __EraseCheck;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EraseCheckDetails))]
    private bool __IsSanitizeFoundRunning;

    [ObservableProperty] private string __PassLabel;
    [ObservableProperty] private string __PreProcessingLabel;
    [ObservableProperty] private bool __IsPreProcessingLoaderShown;
    [ObservableProperty] private string __PreProcessingValue;
    [ObservableProperty] private string __RangeStartString = "0 B";
    [ObservableProperty] private string __RangeEndString = "0 B";
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowHash))]
    private string __HashType;
    [ObservableProperty] private long __RangeStart;
    [ObservableProperty] private long __RangeEnd;
    
    /// <summary>
    /// Drives which slot target errors use: source 0 and target 3 put target errors in the source
    /// slot, while source 2 and target 3 show both, with target errors in their own slot.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSourceErrors))]
    [NotifyPropertyChangedFor(nameof(ShowTargetErrorsInSourceSlot))]
    [NotifyPropertyChangedFor(nameof(ShowTargetErrorsInTargetSlot))]
    private long __SourceBadSectorsCount;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTargetErrorsInSourceSlot))]
    [NotifyPropertyChangedFor(nameof(ShowTargetErrorsInTargetSlot))]
    private long __TargetBadSectorsCount;
    [ObservableProperty] private string __Hash;

    /// <summary>
    /// Most visibility flags depend on this status, so each one is listed here to be re-notified
    /// whenever the status changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFailed))]
    [NotifyPropertyChangedFor(nameof(IsRunning))]
    [NotifyPropertyChangedFor(nameof(HasStarted))]
    [NotifyPropertyChangedFor(nameof(ShowHash))]
    [NotifyPropertyChangedFor(nameof(ShowsNoProgressHint))]
    [NotifyPropertyChangedFor(nameof(ShowEraseCheck))]
    [NotifyPropertyChangedFor(nameof(ShowFailureReason))]
    private ProcessStatus __ProcessStatus;

    /// <summary>
    /// Runs after RangeStart is set; assigning RangeStartString raises that property's own
    /// notification, so the formatted text stays in step with the number.
    /// </summary>
    partial void OnRangeStartChanged(long value)
    {
        RangeStartString = SizeHelper.ByteSizeToString(value, Precision.Stats);
    }

    /// <summary>
    /// Same formatting as the start of the range, using Stats precision.
    /// </summary>
    partial void OnRangeEndChanged(long value)
    {
        RangeEndString = SizeHelper.ByteSizeToString(value, Precision.Stats);
    }

    public bool ShowSourceErrors => SourceBadSectorsCount > 0;

    public bool ShowTargetErrorsInSourceSlot => !ShowSourceErrors && TargetBadSectorsCount > 0;

    public bool ShowTargetErrorsInTargetSlot => ShowSourceErrors && TargetBadSectorsCount > 0;

    // Effective progress shown to the user.
    public double DisplayedProgress => ProgressOverride ?? Progress;

    /// <summary>
    /// True whenever no override is set, which means DisplayedProgress reflects Progress.
    /// </summary>
    public bool IsProgressFollowed => ProgressOverride == null;

    public bool IsFailed
        => ProcessStatus == ProcessStatus.Failed;

    /// <summary>
    /// Shown only for a failed process whose erase check did not itself fail; a null EraseCheck
    /// counts as not failed, so the reason still shows.
    /// </summary>
    public bool ShowFailureReason
        => IsFailed && EraseCheck?.Status != EraseCheckStatus.Failed;

    public bool IsRunning
        => ProcessStatus.IsRunning();

    public bool ShowsNoProgressHint
        => IsRunning && !IsProgressKnown;

    public bool HasStarted
        => ProcessStatus != ProcessStatus.Starting;

    /// <summary>
    /// Compares against the enum member's name, so HashType must hold exactly that text for the
    /// None case to hide the hash.
    /// </summary>
    public bool ShowHash
        => !StringExtensions.IsEmpty(HashType) && HashType != DigestType.None.ToString() && !IsFailed;

    public bool ShowEraseCheck
        => EraseCheck?.Status != null && !IsRunning;
    
    public string EraseCheckDetails => EraseCheckFormatter.Describe(EraseCheck, IsSanitizeFoundRunning);
    public string EraseCheckText => EraseCheckFormatter.StatusText(EraseCheck);

    /// <summary>
    /// The generator exposes this method to the view as CopyHashCommand.
    /// </summary>
    [RelayCommand]
    public Task CopyHash()
    {
        // The catch covers only exceptions thrown while the clipboard call starts; an error inside
        // the returned task reaches whoever awaits it.
        try
        {
            return DesktopAppHelper.SetToClipboardTextAsync(Hash);
        }
        catch
        {
            return Task.CompletedTask;
        }
    }
}
