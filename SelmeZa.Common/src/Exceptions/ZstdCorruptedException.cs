/*
 * Exception holding a caller-supplied message, with no extra fields or inner exception.
 */
namespace SelmeZa.Common.Exceptions;

public class ZstdCorruptedException(string message) : Exception(message);
