/*
 * Holds the settings of an erase run: the pass list, mode, preset, plan mode, file system after
 * erase and mount target. Pattern is a view over Passes that reads only a lone pattern pass and
 * writes only while no passes exist yet.
 */
using SelmeZa.BL.Settings;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase;

public class EraseSettings : BaseSettings, IWithMountSettings
{
	public IReadOnlyList<ErasePass>? Passes { get; set; }

	public string? Pattern
	{
		// Several passes, or one pass of another kind, read as null.
		get => Passes is { Count: 1 } p &&
		       p[0] is { Kind: ErasePassKind.Pattern, Pattern: var pat }
			? pat
			: null;
		set
		{
			// A null value is ignored, and an existing pass list is never replaced.
			if (value is not null && Passes is null)
				Passes = [ ErasePass.Hex(value) ];
		}
	}

	public MountTargetSettings? MountTargetSettings { get; set; }
	public FileSystemType FileSystemAfterErase { get; set; } = FileSystemType.None;
	public EraseMode Mode { get; set; }
	public ErasePlanPreset Preset { get; set; }
	public ErasePlanMode? PlanMode { get; set; }
	public bool TracksRunningSanitize { get; set; }

	public override ProcessMetrics GetAvailableMetrics()
	{
		// Non-overwrite modes expose only progress.
		if (!Mode.IsOverwrite())
			return ProcessMetrics.Progress;
		return base.GetAvailableMetrics();
	}

	/// <summary>
	/// Only modes that may be paused can pick up where they stopped.
	/// </summary>
	public override bool CanResume() =>
		Mode.GetInterruption() == EraseInterruption.Pause;
}
