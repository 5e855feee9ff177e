/*
 * Exception whose message reports a value that failed to parse as a positive integer.
 */
namespace SelmeZa.Common.Exceptions;

public class ParseBytesException(string value) : Exception($"The value {value} cannot be parsed as a positive integer.");
