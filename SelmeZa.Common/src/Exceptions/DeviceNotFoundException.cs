/*
 * Message-only exception; IsAttached catches it to report a device as absent.
 */
using System;

namespace SelmeZa.Common.Exceptions;

public class DeviceNotFoundException(string message) : Exception(message)
{
}
