using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.BL.Erase.Sanitize;

/// <summary>
/// What one sanitize poll ended with, together with the status the device reported.
/// </summary>
/// <param name="Result"> How the poll ended. </param>
/// <param name="Status"> The status read from the device, <see cref="SanitizeStatus.Unknown"/> when none
/// was read. </param>
public record SanitizePollOutcome(SanitizePollResult Result, SanitizeStatus Status)
{
/// <summary>The progress of the sanitize could not be read.</summary>
public static readonly SanitizePollOutcome ProgressUnavailable = new (SanitizePollResult.ProgressUnavailable, SanitizeStatus.Unknown);

/// <summary>The device left the drive's path during the read.</summary>
public static readonly SanitizePollOutcome DeviceGone = new (SanitizePollResult.DeviceGone, SanitizeStatus.Unknown);

/// <summary>The controller reports no sanitize in progress.</summary>
public static readonly SanitizePollOutcome NotRunning = new (SanitizePollResult.NotRunning, SanitizeStatus.Unknown);

/// <summary>The poll found the sanitize completed, with the status read.</summary>
public static SanitizePollOutcome Completed(SanitizeStatus status) => new (SanitizePollResult.Completed, status);
}
