using System.Globalization;
using System.Linq;
using SelmeZa.Common;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Comparison;
using SelmeZa.Domain.Entities.DB.Snapshots;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Domain.Services;

namespace SelmeZa.BL.DriveDetails;

/// <summary>Presentation formatting for drive snapshot history entries</summary>
public static class DriveHistoryFormatter
{
	private const string DATE_FORMAT = "d MMM yyyy, HH:mm";
	private const string DAY_FORMAT = "d MMM yyyy";
	private const string TIME_FORMAT = "HH:mm:ss";
	private const byte ATA_TOTAL_WRITTEN = 241;
	private const byte ATA_TOTAL_READ = 242;
	/// <summary>
	/// Invariant culture keeps the English month abbreviations the same whatever the UI language
	/// is.
	/// </summary>
	private static readonly System.Globalization.CultureInfo DateCulture = System.Globalization.CultureInfo.InvariantCulture;

	/// <summary>Name to display for a snapshot, falling back to a generated one</summary>
	public static string GetName(DriveSnapshotEntity snapshot)
	{
		return string.IsNullOrWhiteSpace(snapshot.Name) ? GetDefaultName(snapshot) : snapshot.Name;
	}

	/// <summary>Generated name identifying when and why a snapshot was taken</summary>
	public static string GetDefaultName(DriveSnapshotEntity snapshot)
	{
		string whenState = snapshot.Source switch
		{
			DriveSnapshotSource.Initial => StringConstants.DriveHistory_Name_Initial,
			DriveSnapshotSource.Before => string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_Name_Before, FormatTask(snapshot.ProcessType)),
			DriveSnapshotSource.After => string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_Name_After, FormatTask(snapshot.ProcessType), FormatOutcome(snapshot.RunOutcome)),
			_ => StringConstants.DriveHistory_Name_Manual
		};
		// Wraps the name with the task that was running when the reading was taken, for example
		// the label of an initial reading taken during a backup.
		return snapshot.DuringProcessType.HasValue
			? string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_Name_During, whenState, FormatTask(snapshot.DuringProcessType))
			: whenState;
	}

	/// <summary>Short name identifying the snapshot kind, without references to the task</summary>
	public static string GetShortName(DriveSnapshotEntity snapshot)
	{
		return string.IsNullOrWhiteSpace(snapshot.Name)
			? snapshot.Source switch
			{
				DriveSnapshotSource.Initial => StringConstants.DriveHistory_Name_Initial,
				DriveSnapshotSource.Before => StringConstants.DriveHistory_Kind_Before,
				DriveSnapshotSource.After => StringConstants.DriveHistory_Kind_After,
				_ => StringConstants.DriveHistory_Name_Manual
			}
			: snapshot.Name;
	}

	/// <summary>Secondary line identifying the task a snapshot relates to, empty when none applies</summary>
	public static string GetNameDetail(DriveSnapshotEntity snapshot)
	{
		// A user-given name already says all there is, so the task detail line is left empty.
		if (!string.IsNullOrWhiteSpace(snapshot.Name))
		{
			return string.Empty;
		}
		// The task is already on the badge, so an after entry's detail line shows only how the
		// task ended.
		if (snapshot.Source == DriveSnapshotSource.After)
		{
			return FormatOutcome(snapshot.RunOutcome);
		}
		return snapshot.DuringProcessType.HasValue
			? string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_DuringTask, FormatTask(snapshot.DuringProcessType))
			: string.Empty;
	}

	/// <summary>Badge naming the related task, or how a non-task entry was taken</summary>
	public static string GetBadge(DriveSnapshotEntity snapshot)
	{
		// ProcessType wins over DuringProcessType, so a before or after entry taken while another
		// task ran is labeled with its own task.
		if ((snapshot.ProcessType ?? snapshot.DuringProcessType).HasValue)
		{
			return FormatTask(snapshot.ProcessType ?? snapshot.DuringProcessType!.Value);
		}
		return snapshot.Source == DriveSnapshotSource.Initial ? StringConstants.DriveHistory_Source_Initial : StringConstants.DriveHistory_Source_Manual;
	}

	/// <summary>True when the snapshot relates to a task, so its badge carries the task colors</summary>
	public static bool HasTask(DriveSnapshotEntity snapshot)
	{
		return (snapshot.ProcessType ?? snapshot.DuringProcessType).HasValue;
	}

	/// <summary>Formats a local day with a relative prefix for today and yesterday</summary>
	public static string FormatDay(DateTime localDay, DateTime localToday)
	{
		string formatted = localDay.ToString(DAY_FORMAT, DateCulture);
		// Subtracts whole dates, so 23:59 yesterday and 00:01 today still count as one day apart;
		// days in the future fall through to the plain date.
		return (localToday.Date - localDay.Date).Days switch
		{
			0 => StringConstants.DriveHistory_Today + " · " + formatted,
			1 => StringConstants.DriveHistory_Yesterday + " · " + formatted,
			_ => formatted
		};
	}

	/// <summary>Usage computed against the previous snapshot, empty when it does not apply</summary>
	public static string FormatUsage(DriveSnapshotEntity? previous, DriveSnapshotEntity snapshot)
	{
		(bool showsRead, bool showsWritten) = (snapshot.ProcessType ?? snapshot.DuringProcessType) switch
		{
			ProcessType.Backup => (true, false),
			ProcessType.Restore or ProcessType.Erase => (false, true),
			ProcessType.Clone => (true, true),
			_ => (false, false)
		};
		// Usage is a difference, so the first entry in the history, with no earlier reading, has
		// nothing to show.
		if (previous == null || !(showsRead || showsWritten))
		{
			return string.Empty;
		}
		DriveComparison comparison = DriveSnapshotComparer.Compare(previous, snapshot);
		var rows = comparison.ChangedRows.Concat(comparison.UnchangedRows).ToList();
		// A row matches either by its comparison field or by its attribute index, so a reading
		// that has only the ATA total-read attribute is still found.
		string? read = FormatGrowth(rows.FirstOrDefault(it => it.Field == ComparisonField.DataUnitsRead || it.Index == ATA_TOTAL_READ));
		string? written = FormatGrowth(rows.FirstOrDefault(it => it.Field == ComparisonField.DataUnitsWritten || it.Index == ATA_TOTAL_WRITTEN));
		// A figure the task should show but cannot be worked out hides the whole usage line, so a
		// half line never appears.
		if ((showsRead && read == null) || (showsWritten && written == null))
		{
			return string.Empty;
		}
		// Parts with no growth drop out, so a clone that read 2 GB and wrote nothing shows only
		// the read part, and all parts empty gives an empty string.
		return string.Join(" · ", new[]
		{
			showsRead && read!.Length > 0 ? string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_UsageRead, read) : null,
			showsWritten && written!.Length > 0 ? string.Format(CultureInfo.CurrentCulture, StringConstants.DriveHistory_UsageWritten, written) : null
		}.Where(it => it != null));
	}

	private static string? FormatGrowth(ComparisonRow? row)
	{
		// Only a rise or no change on a row marked Changed, Unchanged or NotAvailable counts; a
		// missing delta, a drop or any other change state returns null, which makes FormatUsage
		// show nothing at all.
		if (row?.Delta is not { } delta || row.Change is not (ComparisonChange.Changed or ComparisonChange.Unchanged or ComparisonChange.NotAvailable) || delta < 0)
		{
			return null;
		}
		// An empty string means the row matched and did not grow; the caller keeps the line but
		// leaves that part out.
		if (delta == 0)
		{
			return string.Empty;
		}
		string? formatted = row.Unit switch
		{
			ComparisonUnit.Bytes => "+" + SizeHelper.ByteSizeToString((UInt128)delta, Precision.Default),
			ComparisonUnit.Count => "+" + delta.ToString("N0", CultureInfo.CurrentCulture),
			_ => null
		};
		return formatted;
	}

	/// <summary>Source label of a snapshot entry</summary>
	public static string FormatSource(DriveSnapshotSource source)
	{
		return source switch
		{
			DriveSnapshotSource.Initial => StringConstants.DriveHistory_Source_Initial,
			DriveSnapshotSource.Manual => StringConstants.DriveHistory_Source_Manual,
			_ => StringConstants.DriveHistory_Source_Automatic
		};
	}

	/// <summary>Display label of a process task, empty when absent</summary>
	public static string FormatTask(ProcessType? type)
	{
		return type switch
		{
			ProcessType.Clone => StringConstants.Clone,
			ProcessType.Backup => StringConstants.Backup,
			ProcessType.Restore => StringConstants.Restore,
			ProcessType.Erase => StringConstants.Erase,
			_ => string.Empty
		};
	}

	/// <summary>Display label of a task outcome, Failed when it ended before completing</summary>
	public static string FormatOutcome(ProcessStatus? outcome)
	{
		// Any status other than completed, paused or stopped, including null, is reported as
		// failed.
		return outcome switch
		{
			ProcessStatus.Success => StringConstants.DriveHistory_Outcome_Completed,
			ProcessStatus.Paused => StringConstants.DriveHistory_Outcome_Paused,
			ProcessStatus.Stopped or ProcessStatus.Aborted => StringConstants.DriveHistory_Outcome_Stopped,
			_ => StringConstants.DriveHistory_Outcome_Failed
		};
	}

	/// <summary>Display label of a failed or degraded reading, empty when nothing was read</summary>
	public static string FormatFailure(DriveSnapshotEntity snapshot)
	{
		// The bridge label is kept only when the reading names a bridge; with no bridge name it is
		// reported as plain missing SMART support.
		return snapshot.Failure == DriveReadFailure.BridgeWithoutSmart && string.IsNullOrEmpty(snapshot.Identity?.UsbBridgeName)
			? FormatFailure(DriveReadFailure.SmartNotSupported)
			: FormatFailure(snapshot.Failure ?? DriveReadFailure.None);
	}

	/// <summary>Display label of a failed or degraded reading, empty when nothing needs reporting</summary>
	public static string FormatFailure(DriveReadFailure failure)
	{
		return failure switch
		{
			DriveReadFailure.None => string.Empty,
			DriveReadFailure.DriveNotFound => StringConstants.DriveHistory_Failure_DriveNotFound,
			DriveReadFailure.SmartNotSupported => StringConstants.DriveHistory_Failure_SmartNotSupported,
			DriveReadFailure.Timeout => StringConstants.DriveHistory_Failure_Timeout,
			DriveReadFailure.BridgeWithoutSmart => StringConstants.DriveHistory_Failure_BridgeWithoutSmart,
			_ => StringConstants.DriveHistory_Failure_ReadError
		};
	}

	/// <summary>Formats a UTC timestamp in the local time zone</summary>
	public static string FormatDate(DateTime utc)
	{
		return utc.ToLocalTime().ToString(DATE_FORMAT, DateCulture);
	}

	/// <summary>Formats the time of day of a UTC timestamp in the local time zone</summary>
	public static string FormatTime(DateTime utc)
	{
		return utc.ToLocalTime().ToString(TIME_FORMAT, DateCulture);
	}

	/// <summary>True when a snapshot was read after the moment it was recorded</summary>
	public static bool WasReadLater(DriveSnapshotEntity snapshot)
	{
		// The one-second margin keeps the small gap between recording and reading an entry from
		// counting as a late read.
		return snapshot.ReadAtUtc - snapshot.CreatedAtUtc > TimeSpan.FromSeconds(1);
	}

	/// <summary>Compact representation of a time span for history rows</summary>
	public static string FormatElapsed(TimeSpan elapsed)
	{
		// Each tier truncates to its largest unit and keeps one smaller unit, for example 1 d 3 h
		// for 27.5 hours or 2 min 5 s for 125 seconds.
		if (elapsed.TotalDays >= 1) return $"{(int)elapsed.TotalDays} d {elapsed.Hours} h";
		if (elapsed.TotalHours >= 1) return $"{(int)elapsed.TotalHours} h {elapsed.Minutes} min";
		if (elapsed.TotalMinutes >= 1) return $"{(int)elapsed.TotalMinutes} min {elapsed.Seconds} s";
		// A negative span, which can happen when clocks differ, shows as 0 s.
		return $"{Math.Max(0, (int)elapsed.TotalSeconds)} s";
	}
}
