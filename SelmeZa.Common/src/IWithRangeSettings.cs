/*
 * Marks a type whose RangeSettings can be read and replaced through one property.
 */
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.Common
{
	public interface IWithRangeSettings
	{
		RangeSettings RangeSettings {get; set;}
	}
}
