/*
 * Secure-erase handle for one drive: runs an erase in a mode, estimates its minutes, exposes a
 * password.
 */
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;

public interface ISecureEraseDrive : IEraseDrive
{
    string Password { get; }
    SecureEraseResult Erase(SecureEraseMode mode);
    int EstimatedMinutes(SecureEraseMode mode);
}
