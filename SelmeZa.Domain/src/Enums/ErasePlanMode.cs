/*
 * One erase pass or several; SinglePass is 0 and the default.
 */
namespace SelmeZa.Domain.Enums;

public enum ErasePlanMode
{
    SinglePass,
    MultiPass,
}
