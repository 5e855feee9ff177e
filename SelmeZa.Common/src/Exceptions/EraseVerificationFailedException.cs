/*
 * Exception for a failed erase check, optionally wrapping the exception that caused it.
 */
using System;

namespace SelmeZa.Common.Exceptions;

public class EraseVerificationFailedException(string message, Exception? innerException = null) : Exception(message, innerException)
{
}
