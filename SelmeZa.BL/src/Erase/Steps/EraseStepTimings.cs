/*
 * Groups the waits and poll intervals that erase steps sleep for between firmware commands or
 * after passes, and provides a shared Default built from the constants below.
 */
using SelmeZa.BL.Process;

namespace SelmeZa.BL.Erase.Steps;

/// <summary>
/// Tunable waits and polling intervals the erase process sleeps for between firmware commands.
/// </summary>
public sealed record EraseStepTimings(
	TimeSpan SecureErasePollInterval,
	TimeSpan SecureEraseProgressFillDelay,
	int SanitizeStatusRetryDelayMs,
	TimeSpan PassFinishDelay,
	TimeSpan SanitizePollInterval,
	TimeSpan SanitizeOverwritePollInterval,
	TimeSpan PreprocessingPollInterval,
	TimeSpan FormatNvmUnconfirmedWait,
	int FormatNvmUnconfirmedAttempts)
{
	const int SECURE_ERASE_POLL_INTERVAL_SECONDS = 1;
	const int SECURE_ERASE_PROGRESS_FILL_DELAY_MS = 50;
	const int SANITIZE_POLL_INTERVAL_SECONDS = 1;
	const int SANITIZE_OVERWRITE_POLL_INTERVAL_SECONDS = 60;
	const int PREPROCESSING_POLL_INTERVAL_MS = 100;
	const int FORMAT_NVM_UNCONFIRMED_WAIT_SECONDS = 60;
	const int FORMAT_NVM_UNCONFIRMED_LIMIT_SECONDS = 600;
	const int FORMAT_NVM_UNCONFIRMED_ATTEMPTS = 10;

	/// <summary>
	/// Default uses 1-second firmware polls and a 60-second poll during sanitize overwrite. It
	/// allows up to 10 unconfirmed Format NVM waits of 60 seconds each. The sanitize retry delay is
	/// an int of milliseconds rather than a TimeSpan, and the pass finish delay reuses Processing's
	/// default.
	/// </summary>
	public static EraseStepTimings Default { get; } = new(
		TimeSpan.FromSeconds(SECURE_ERASE_POLL_INTERVAL_SECONDS),
		TimeSpan.FromMilliseconds(SECURE_ERASE_PROGRESS_FILL_DELAY_MS),
		SanitizeStatusRetryDelayMs: 1000,
		Processing.DefaultFinishDelay,
		TimeSpan.FromSeconds(SANITIZE_POLL_INTERVAL_SECONDS),
		TimeSpan.FromSeconds(SANITIZE_OVERWRITE_POLL_INTERVAL_SECONDS),
		TimeSpan.FromMilliseconds(PREPROCESSING_POLL_INTERVAL_MS),
		TimeSpan.FromSeconds(FORMAT_NVM_UNCONFIRMED_WAIT_SECONDS),
		FORMAT_NVM_UNCONFIRMED_ATTEMPTS);
}
