/*
 * Erase plan preset; Custom is 0, so the default is Custom.
 */
namespace SelmeZa.Domain.Enums;

public enum ErasePlanPreset
{
    Custom,
    Dod,
}
