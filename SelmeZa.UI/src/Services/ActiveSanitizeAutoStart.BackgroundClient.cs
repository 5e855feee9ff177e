using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using Microsoft.Extensions.Logging;

namespace SelmeZa.UI.Services;

/// <summary>
/// Catches the already-running sanitize operations and resumes the auto-erase process
/// </summary>
public sealed partial class ActiveSanitizeAutoStart : IRunningSanitizeHandler
{
    /// <summary>
    /// A headless client that does not have anything to show - to provide to the handler
    /// </summary>
    private sealed class BackgroundClient(ILogger logger) : IClient
    {
        /// <summary>
        /// No user can answer here, so every request is logged and declined with Cancel.
        /// </summary>
        public UserAnswer Request(UserRequestModel request)
        {
            logger.LogWarning("AUTO ERASE: request cancelled => {Request}", request.UserRequest);
            return UserAnswer.Cancel;
        }

        /// <summary>
        /// Only the notification type name is logged.
        /// </summary>
        public void Notify(NotifyRequest request)
        {
            logger.LogInformation("AUTO ERASE: notification => {Notification}", request.GetType().Name);
        }

        /// <summary>
        /// Messages are logged at information level whatever their type.
        /// </summary>
        public void Message(MessageType type, string message)
        {
            logger.LogInformation("AUTO ERASE: {Type} => {Message}", type, message);
        }

        /// <summary>
        /// No one can type input, so an empty string is always returned, secure or not.
        /// </summary>
        public string RequestInput(string prompt, bool secure)
        {
            return string.Empty;
        }
    }
}
