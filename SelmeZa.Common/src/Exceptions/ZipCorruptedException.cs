/*
 * Exception holding a caller-supplied message, with no extra fields or inner exception.
 */
namespace SelmeZa.Common.Exceptions;

public class ZipCorruptedException(string message) : Exception(message);
