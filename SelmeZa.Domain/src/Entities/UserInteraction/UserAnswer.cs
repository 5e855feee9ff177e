namespace SelmeZa.Domain.Entities.UserInteraction;

/// <summary>
/// None is 0, so an unset answer equals the request-error value.
/// </summary>
public enum UserAnswer
{
    None, // return for request error
    Yes,
    No,
    Cancel
}
