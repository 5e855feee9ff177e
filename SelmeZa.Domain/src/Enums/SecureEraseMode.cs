/*
 * Secure erase variant; Normal is 0 and the default value.
 */
namespace SelmeZa.Domain.Enums;

public enum SecureEraseMode
{
    Normal,
    Enhanced,
}
