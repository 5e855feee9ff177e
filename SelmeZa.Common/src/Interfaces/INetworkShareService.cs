/*
 * Declares connecting to a UNC share with a username and password, returning a
 * NetworkShareConnectResult, and checking whether a share root is already connected.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces
{
	public interface INetworkShareService
	{
		NetworkShareConnectResult TryConnectToShare(string remoteUNC, string username, string password);
		bool IsAlreadyConnected(string shareRoot);
	}
}
