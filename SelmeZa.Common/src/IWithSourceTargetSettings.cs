/*
 * Marks a type whose SourceTargetSettings can be read and replaced through one property.
 */
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.Common
{
	public interface IWithSourceTargetSettings
	{
		SourceTargetSettings SourceTargetSettings {get; set;}
	}
}
