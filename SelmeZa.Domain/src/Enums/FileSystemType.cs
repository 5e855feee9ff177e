/*
 * File system choice; None is 0, so the default is none.
 */
namespace SelmeZa.Domain.Enums;

public enum FileSystemType
{
    None,
    NTFS,
    exFAT,
}
