namespace SelmeZa.Domain.Entities.UserInteraction;

/// <summary>
/// Показывает какое меню открыть во время работы
/// </summary>
public enum UserActionRequest
{
    /// <summary>
    /// ShowImageOptions is 0 and is what a default value holds.
    /// </summary>
    ShowImageOptions,
    ShowEraseOptions,
}
