/*
 * Maps each process type to the name of its options template; GetTemplate uses the dictionary
 * indexer.
 */
using System.Collections.Generic;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Helpers;

public class ProcessOptionTemplateMap
{
	private readonly Dictionary<ProcessType, string> __ProcessOptionTemplateMap = new()
	{
		{ ProcessType.Clone, "CloneOptionsTemplate" },
		{ ProcessType.Backup, "BackupOptionsTemplate" },
		{ ProcessType.Restore, "RestoreOptionsTemplate" },
		{ ProcessType.Erase, "EraseOptionsTemplate" }
	};

	/// <summary>
	/// A process type with no entry, such as an unmapped value, throws KeyNotFoundException.
	/// </summary>
	public string GetTemplate(ProcessType processType) => __ProcessOptionTemplateMap[processType];
}
