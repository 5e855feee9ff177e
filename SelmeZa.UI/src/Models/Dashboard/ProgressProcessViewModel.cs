/*
 * Wraps an IProcess as a dashboard row and exposes its identity, progress, speed and time-left
 * text as bindable properties. For a running or paused process, a PollingService calls back on a
 * fixed interval; each callback raises change notifications and recomputes a time stage. The time
 * stage selects the localized text shown in place of time left and ranks rows for sorting. Speed
 * is reported only when the process advertises the Speed metric. Dispose stops polling.
 */
using System;
using System.Text;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Converters;

namespace SelmeZa.UI.Models.Dashboard;

public class ProgressProcessViewModel : BaseProcessViewModel, IDisposable
{
	protected readonly IProcess __Model;

	/// <summary>
	/// Whether the process can be started if several of them are selected
	/// </summary>
	public bool IsSelectable => (InnerProcess?.Status is ProcessStatus.Running or ProcessStatus.Pausing) == false;

	public override Guid Id => __Model.Id;
	public override ProcessType Type => __Model.Type;
	public override DataSourceModel? Source => __Model.Source?.GetDataSourceModel();
	public override DataSourceModel Target => __Model.Target.GetDataSourceModel();
	public override long DateStart => __Model.DateStart;
	public override ProcessStatus Status => __Model.Status;
	/// <summary>
	/// Reads the statistics' time-left value, which the TimeLeft stage formats as remaining time.
	/// </summary>
	public override double TimeElapsed => __Model.Statistics.TimeLeft;
	public override string TimeElapsedString => __TimeElapsedString;
	private string __TimeElapsedString;
	
	/// <summary>
	/// The tuple compares by stage first, then by seconds, so Finalizing rows sort before Pausing
	/// rows whatever their times.
	/// </summary>
	public IComparable TimeSortValue
	{
		// We map tuples to a list of already comparable values (TimeStage, every data used to sort content.
		get => 
			(__TimeStage,TimeElapsed);
	}

	/// <summary>
	/// Declaration order is the sort rank used by TimeSortValue.
	/// </summary>
	private enum TimeStage
	{
		Finalizing,
		TimeLeft,
		Estimating,
		NoEstimate,
		Preparing,
		Pausing
	}
	private TimeStage __TimeStage = TimeStage.Preparing;
	
	private readonly SecondsToReadableStringConverter __SecondConverter = new();
	public override long Progress => __Model.Statistics.Progress;

	public override bool IsDashboardSerialNumbersEnabled => __IsDashboardSerialNumbersEnabled;
	private bool __IsDashboardSerialNumbersEnabled;
	
	public bool IsIndeterminate => __Model.IsMainTaskIndeterminate();

	public long Speed => __Model.Statistics.ProcessSpeed;
	private readonly SpeedToReadableStringConverter __SpeedConverter = new();
	/// <summary>
	/// Shows the localized "not available" text whenever the process lacks the Speed metric, even
	/// if Speed holds a number.
	/// </summary>
	public string? SpeedString
	{
		get
		{
			if (IsSpeedNotAvailable())
				return Str.Get("Dashboard_NotAvailable");

			var s = __SpeedConverter.Convert(Speed, null, null, null);
			return s?.ToString();
		}

	}
	/// <summary>
	/// false sorts before true, so (false, 500) ranks below (true, 1): rows without speed come
	/// first in ascending order.
	/// </summary>
	public IComparable SpeedSortValue
	{
		// We map a tuple to a list of already comparable values (if speed is available, integer sort)
		get => 
			(IsSpeedNotAvailable() == false, Speed);
	}

	/// <summary>
	/// Used for in-process collapsed/minimized view
	/// </summary>
	public string MinimizedViewName { get; }
	/// <summary>
	/// Computed on read, so bindings see a change only when a notification is raised, which happens
	/// once in the constructor.
	/// </summary>
	public override bool HasJustBeenAdded => DateTimeOffset.Now.ToUnixTimeSeconds() - __Model.DateStart < __HasJustBeenAddedSeconds;

	/// <summary>
	/// This should ONLY be edited from <see cref="IDashboardProcessManager"/>
	/// </summary>
	public IProcess InnerProcess => __Model;
	public override RangeSettings? RangeSettings => __Model.RangeSettings;

	/// <summary>
	/// Clone and backup describe the row by their source, other types by their target.
	/// </summary>
	private readonly IDataSource<NameId> __DataSourceForView;
	/// <summary>
	/// Sticky flag: once any positive TimeLeft is seen it stays true, so a later zero still shows
	/// the TimeLeft stage instead of Estimating.
	/// </summary>
	private bool __HasTimeLeftEstimate;

	internal const int STATISTICS_POLL_INTERVAL_MS = 1000;
	/// <summary>
	/// Stays null unless the process starts Running or Paused; Dispose tolerates that.
	/// </summary>
	private readonly PollingService __PollingService;


	public ProgressProcessViewModel(IProcess model, bool isDashboardSerialNumbersEnabled) : this(model, isDashboardSerialNumbersEnabled, STATISTICS_POLL_INTERVAL_MS)
	{
	}

	internal ProgressProcessViewModel(IProcess model, bool isDashboardSerialNumbersEnabled, int statisticsPollIntervalMs)
	{
		__Model = model;
		__IsDashboardSerialNumbersEnabled = isDashboardSerialNumbersEnabled;

		__DataSourceForView = __Model.Type is ProcessType.Clone or ProcessType.Backup
			? __Model.Source
			: __Model.Target;

		// Computed once, so later size or name changes are not reflected.
		MinimizedViewName = GetNameForView();
		// Runs before any poll so TimeElapsedString is set from the start.
		UpdateTimeStage();

		// Processes in other statuses get no periodic updates.
		if (model.Status is ProcessStatus.Running or ProcessStatus.Paused)
		{
			__PollingService = new PollingService();
			__PollingService.StartPolling(Statistics_StatisticsUpdated, statisticsPollIntervalMs);
		}

		OnPropertyChanged(nameof(HasJustBeenAdded));
	}

	/// <summary>
	/// Raised on every poll; the properties re-read the model, so only notifications are needed
	/// here.
	/// </summary>
	private void Statistics_StatisticsUpdated()
	{
		OnPropertyChanged(nameof(Speed));
		OnPropertyChanged(nameof(SpeedString));
		OnPropertyChanged(nameof(SpeedSortValue));
		OnPropertyChanged(nameof(Progress));
		OnPropertyChanged(nameof(IsSelectable));
		OnPropertyChanged(nameof(IsIndeterminate));
		UpdateTimeStage();
	}

	/// <summary>
	/// Checks run in order and the first match wins. Pausing beats everything, and preprocessing
	/// phases beat progress. For example, progress 40 with no positive TimeLeft seen yet gives
	/// Estimating; after TimeLeft 120 has been seen, it gives TimeLeft with converted text.
	/// </summary>
	private void UpdateTimeStage()
	{
		// Without preprocessing, the enum default is tested for before/after main task.
		var preprocessingType = __Model.Preprocessing?.PreprocessingType ?? default(PreprocessingType);
		var isAfterMainTask = preprocessingType.IsAfterMainTask();
		var isBeforeMainTask = preprocessingType.IsBeforeMainTask();
		var isPausing = __Model.Status is ProcessStatus.Pausing;
		var progress = __Model.Statistics.Progress;
		var isOverEstimate = __Model.Statistics.IsOverEstimate;
		__HasTimeLeftEstimate |= __Model.Statistics.TimeLeft > 0;
		
		if (isPausing)
		{
			__TimeStage = TimeStage.Pausing;
			// Null settings make the comparison false, so Pausing is shown; only settings that
			// report no resume show Stopping.
			__TimeElapsedString = Str.Get(__Model.GetSettings<IProcessSettings>()?.CanResume() == false ? "Dashboard_Stopping" : "Dashboard_Pausing");
		}
		else if (isBeforeMainTask)
		{
			__TimeStage = TimeStage.Preparing;
			__TimeElapsedString = Str.Get("Dashboard_Preparing");
		}
		else if (isAfterMainTask)
		{
			__TimeStage = TimeStage.Finalizing;
			__TimeElapsedString = Str.Get("Dashboard_Finalizing");
		}
		else if (__Model.Statistics.IsProgressKnown == false)
		{
			__TimeStage = TimeStage.NoEstimate;
			__TimeElapsedString = Str.Get("Dashboard_NoEstimate");
		}
		else if (progress >= 100)
		{
			// Reached only when progress is known and no preprocessing phase applies.
			__TimeStage = TimeStage.Finalizing;
			__TimeElapsedString = Str.Get("Dashboard_Finalizing");
		}
		else if (isOverEstimate)
		{
			__TimeStage = TimeStage.NoEstimate;
			__TimeElapsedString = Str.Get("Dashboard_NoEstimate");
		}
		else if (__HasTimeLeftEstimate == false)
		{
			// We wait the first time left estimate has been calculated
			__TimeStage = TimeStage.Estimating;
			__TimeElapsedString = Str.Get("Dashboard_Estimating");
		}
		else
		{
			__TimeStage = TimeStage.TimeLeft;
			__TimeElapsedString = __SecondConverter.Convert(TimeElapsed, null, TimeMode.Left, null)!.ToString()!;
		}
		
		// Raised after every recompute, because the stage can change even when the seconds value
		// does not.
		OnPropertyChanged(nameof(TimeElapsed));
		OnPropertyChanged(nameof(TimeElapsedString));
		OnPropertyChanged(nameof(TimeSortValue));
	}

	public override T GetSettings<T>()
	{
		return __Model.GetSettings<T>();
	}

	private bool IsSpeedNotAvailable()
	{
		return __Model.AvailableMetrics.HasFlag(ProcessMetrics.Speed) == false;
	}

	private string GetNameForView()
	{
		// For example the size text, then " - ", then the data source name.
		return __DataSourceForView.SizeInBytes.ByteSizeToString() + " - " + __DataSourceForView.GetDataSourceName();
	}
	
	public void Dispose()
	{
		__PollingService?.Dispose();
	}

	public void SetDashboardSerialNumbersEnabled(bool value)
	{
		// An unchanged value returns early, so no redundant notifications are raised.
		if (__IsDashboardSerialNumbersEnabled == value)
			return;

		__IsDashboardSerialNumbersEnabled = value;
		OnPropertyChanged(nameof(IsDashboardSerialNumbersEnabled));
		// The visibility property presumably depends on the flag, so both are refreshed together.
		OnPropertyChanged(nameof(IsDashboardSerialVisible));
	}
}
