/*
 * Declares a single method that returns a ClientType.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces
{
	public interface IClientResolver
	{
		ClientType GetClientType();
	}
}
