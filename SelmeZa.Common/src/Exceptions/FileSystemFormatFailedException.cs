/*
 * Exception for a failed file system format; its constructor requires an inner exception as the
 * cause.
 */
using System;

namespace SelmeZa.Common.Exceptions;

public class FileSystemFormatFailedException(string message, Exception innerException) : Exception(message, innerException)
{
}
