/*
 * Common settings for the backup, erase, clone and restore settings. The four subtypes are
 * registered with System.Text.Json, so a value typed as BaseSettings serializes with its subtype's
 * own properties.
 */
using System.Text.Json.Serialization;
using SelmeZa.BL.Backup;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Erase;
using SelmeZa.BL.Restore;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;


namespace SelmeZa.BL.Settings;

[JsonDerivedType(typeof(BackupSettings))]
[JsonDerivedType(typeof(EraseSettings))]
[JsonDerivedType(typeof(CloneSettings))]
[JsonDerivedType(typeof(RestoreSettings))]
public class BaseSettings : IBaseSettings
{
	public required SourceTargetSettings SourceTargetSettings { get; set; }

	public required RangeSettings RangeSettings { get; set; }

	public bool ShutdownOnSuccess { get; set; }

	/// <summary>
	/// By default every metric is offered and a process may be resumed; subclasses override these.
	/// </summary>
	public virtual ProcessMetrics GetAvailableMetrics() => ProcessMetrics.All;

	public virtual bool CanResume() => true;
}
