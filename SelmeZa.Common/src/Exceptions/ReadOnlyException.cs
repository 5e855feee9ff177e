/*
 * Exception carrying only a caller-supplied message, with no other data stored.
 */
namespace SelmeZa.Common.Exceptions;

public class ReadOnlyException(string message) : Exception(message);
