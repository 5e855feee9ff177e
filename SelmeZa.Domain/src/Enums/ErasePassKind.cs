/*
 * Kind of erase pass; Pattern is 0 and the default value.
 */
namespace SelmeZa.Domain.Enums;

public enum ErasePassKind
{
    Pattern,
    Random,
    Verify,
}
