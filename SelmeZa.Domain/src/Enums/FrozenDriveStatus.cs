namespace SelmeZa.Domain.Enums;

/// <summary>
/// Frozen is 0, so a default-initialized status reads as Frozen.
/// </summary>
public enum FrozenDriveStatus
{
    Frozen,//target is frozen and cannot receive security commands
    NotFound,//target no longer exists in system
    NotFrozen,//target is not frozen and can use security commands
}
