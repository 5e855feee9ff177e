/*
 * Pairs a device with the status of its running sanitize operation.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.Erase;

public sealed record ActiveSanitize(DeviceInfo Device, SanitizeStatus Status);
