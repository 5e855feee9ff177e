/*
 * Callback given the device path and SanitizeStatus of a sanitize found running.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;

public interface IRunningSanitizeHandler
{
    void Found(string devicePath, SanitizeStatus status);
}
