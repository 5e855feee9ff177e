using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.BL.Erase.Steps;

public sealed class EraseStepContext
{
	const int PERCENT_COMPLETE = 100;

	public required IProcessStatistics Statistics { get; init; }

	/// <summary>
	/// Bytes already processed inside the step when the run resumes.
	/// </summary>
	public required long ResumeOffset { get; init; }

	/// <summary>
	/// Ends the run at 100% with no time left.
	/// </summary>
	public void MarkComplete()
	{
		// Used where the step's own byte counter cannot reach 100%.
		Statistics.Progress = PERCENT_COMPLETE;
		Statistics.TimeLeft = 0;
	}
}
