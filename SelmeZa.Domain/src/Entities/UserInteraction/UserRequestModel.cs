/*
 * Records for user-interaction requests: a generic model that pairs a UserActionRequest with typed
 * data, an untyped model that pairs a UserRequest with object data, and payload records for a size
 * comparison, a running sanitize and a target overwrite.
 */
namespace SelmeZa.Domain.Entities.UserInteraction;

public record UserRequestModel<T>()
{
    public UserActionRequest UserActionRequest { get; init; }
    public T? RequestData { get; init; }
    public object? ViewModel { get; init; }
    /// <summary>
    /// Marked required, so every object initializer of the generic model must set ProcessType,
    /// while the untyped model leaves it optional.
    /// </summary>
    public required ProcessType ProcessType { get; init; }
}

public record UserRequestModel()
{
    public UserRequest UserRequest { get; init; }
    public ProcessType ProcessType { get; init; }
    public object? RequestData { get; init; }
}

public record SourceTargetSizeRequestData
{
    public long SourceSizeInBytes { get; init; }
    public long TargetSizeInBytes { get; init; }
}

public record RunningSanitizeRequestData
{
    public string? Model { get; init; }
    public string? Serial { get; init; }
    public int PercentComplete { get; init; }
}

public record TargetDeviceOverwriteRequestData
{
    public string? TargetId { get; init; }
    public string? Model { get; init; }
    public string? Serial { get; init; }
    public IReadOnlyCollection<string>? PartitionLetters { get; init; }
}
