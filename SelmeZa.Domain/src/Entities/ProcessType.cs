/*
 * Operation kind; Clone is 0, so a default value reads as Clone.
 */
namespace SelmeZa.Domain.Entities;

public enum ProcessType
{
    Clone,
    Restore,
    Backup,
    Erase,
}
