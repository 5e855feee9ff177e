/*
 * Declares feedback handling: initial form content, async sending that returns a
 * TelemetrySendResult, saving feedback, and methods to reset a resend cycle and to send stored
 * feedback.
 */
using SelmeZa.Common.Models;

using System;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface IFeedbackService
	{
		FeedbackForm GetInitialContent();

		Task<TelemetrySendResult> SendFeedback(Guid id, string name, string email, string message);
		void SaveFeedback(Guid id, string name, string email, string message);
		void ResetResendCycle();
		void SendStoredFeedback();
	}
}
