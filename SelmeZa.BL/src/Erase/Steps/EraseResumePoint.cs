namespace SelmeZa.BL.Erase.Steps;

/// <param name="CompletedSteps">Whole steps already done; they are not re-run.</param>
/// <param name="OffsetInStep">Carried progress inside the first resumed step.</param>
public sealed record EraseResumePoint(int CompletedSteps, long OffsetInStep)
{
	/// <summary>
	/// No completed steps and no carried progress: a fresh run.
	/// </summary>
	public static readonly EraseResumePoint Start = new(0, 0);
}
