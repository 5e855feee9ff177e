using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Erase.Steps;

public sealed class EraseStepRunner(IProcessStatistics statistics)
{
	private readonly IProcessStatistics __Statistics = statistics;

	/// <summary>
	/// Runs the steps from the resumption point. <paramref name="onStepCompleted"/> is called after every
	/// completed step (1-based count of steps now fully done); <paramref name="onPassCompleted"/> is called
	/// after a step that processed data, which is when the current pass has verifiably finished.
	/// </summary>
	public async Task<ProcessStatus> Run(IReadOnlyList<IEraseStep> steps, EraseResumePoint resumePoint,
		Action<int> onStepCompleted, Action<IEraseStep> onPassCompleted, CancellationToken token)
	{
		// Firmware steps report zero bytes, so only data passes count toward total bytes and the
		// pass count.
		var totalBytes = steps.Sum(step => step.SizeInBytes);
		var passCount = steps.Count(step => step.SizeInBytes > 0);
		var aggregating = new Process.Statistics.AggregatingProcessStatistics(__Statistics, totalBytes, passCount);
		var passNumber = 0;

		for (var index = 0; index < steps.Count; index++)
		{
			var step = steps[index];
			if (step.SizeInBytes > 0)
				passNumber++;

			// Steps finished before the interruption are skipped, but their bytes still go to the
			// aggregate so overall progress resumes at the right point.
			if (index < resumePoint.CompletedSteps)
			{
				aggregating.AdvanceStep(step.SizeInBytes);
				continue;
			}

			if (token.IsCancellationRequested)
				return ProcessStatus.Stopped;

			// Only the step that was interrupted resumes partway through; every later step starts
			// at offset zero.
			var offset = index == resumePoint.CompletedSteps ? resumePoint.OffsetInStep : 0;
			if (step.SizeInBytes > 0)
				aggregating.BeginPass(passNumber, passNumber > 1 && offset == 0, step.IsWritePass);

			var result = await step.Execute(new EraseStepContext { Statistics = aggregating, ResumeOffset = offset }, token);
			if (result != ProcessStatus.Success)
				return result;

			aggregating.AdvanceStep(step.SizeInBytes);
			if (step.SizeInBytes > 0)
			{
				onPassCompleted(step);
				// The last pass is not ended, so the final statistics remain on it.
				if (passNumber < passCount)
					aggregating.EndPass();
			}

			// The count is 1-based, so a stored value of N resumes at step index N.
			onStepCompleted(index + 1);
		}

		return ProcessStatus.Success;
	}
}
