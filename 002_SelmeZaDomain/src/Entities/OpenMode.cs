namespace SelmeZa.Domain.Entities;

/// <summary>
/// ReadOnly is 0, so an unset open mode defaults to read-only.
/// </summary>
public enum OpenMode
{
    ReadOnly,
    ReadWrite
}
