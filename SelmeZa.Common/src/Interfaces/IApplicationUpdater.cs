using SelmeZa.Domain.Enums;

using System;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	/// <summary>
	/// Declares an updater lifecycle of Init, async RunUpdater and Stop, Cleanup and an in-progress
	/// check, reporting results through events for a new version string, no updates, or an
	/// ApplicationUpdateFailureType.
	/// </summary>
	public interface IApplicationUpdater
	{
		event EventHandler<string> NewVersionAvailable;
		event EventHandler NoUpdatesAvailable;

		event EventHandler<ApplicationUpdateFailureType> UpdateError;

		void Init();
		Task Stop();
		Task RunUpdater();
		void Cleanup();
		bool IsInProgress();
	}
}
