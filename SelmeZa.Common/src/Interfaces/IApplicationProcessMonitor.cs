namespace SelmeZa.Common.Interfaces
{
	public interface IApplicationProcessMonitor
	{
		/// <summary>
		/// Check if the application processes are still running.
		/// </summary>
		bool IsApplicationProcessesRunning();
	}
}
