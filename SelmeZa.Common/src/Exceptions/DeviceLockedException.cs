/*
 * Exception carrying a message for an operation refused because a device is locked.
 */
using SelmeZa.Common.Entities;
using System;

namespace SelmeZa.Common.Exceptions;

public class DeviceLockedException(DeviceId id, string message) : Exception(message)
{
}
