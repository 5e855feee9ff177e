/*
 * Marks a type whose ForceClientSettings can be read and set.
 */
using SelmeZa.Common.Models;

namespace SelmeZa.Common.Interfaces
{
	public interface IForceSettingsClient
	{
		ForceClientSettings ForceSettings{get; set;}
	}
}
