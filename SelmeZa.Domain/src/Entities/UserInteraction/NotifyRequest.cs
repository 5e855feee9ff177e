namespace SelmeZa.Domain.Entities.UserInteraction;

/// <summary>
/// Not all UserActionRequests need an answer. For those who don't need an answer, you can use this requests.
/// Or if you need a intermediates step with information for Info_Label for the progressbarDialog.
/// </summary>
public abstract class NotifyRequest
{
    /// <summary>
    /// The protected constructor means only derived types can be created. Each nested type is a
    /// separate notice, told apart by its type rather than by a field.
    /// </summary>
    protected NotifyRequest() {}

    public class CannotUnMountSystemDevice : NotifyRequest {}
    public class SessionWasResumed : NotifyRequest {}
    public class SessionCancelled : NotifyRequest {}
    public class StartNewSession : NotifyRequest {}
    public class FollowingRunningSanitize : NotifyRequest {}
    /// <summary>
    /// Model and serial are stored as given, with no trimming or null check.
    /// </summary>
    public class RunningSanitizeLeft(string model, string serial) : NotifyRequest
    {
        public string Model { get; } = model;
        public string Serial { get; } = serial;
    }
    public class DeviceInUseByAnotherProcess(string model, string serial) : NotifyRequest
    {
        public string Model { get; } = model;
        public string Serial { get; } = serial;
    }
    public class FileInUseByAnotherProcess(string filePath) : NotifyRequest
    {
        public string FilePath { get; } = filePath;
    }
}
