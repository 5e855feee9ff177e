/*
 * Internal exception whose message names the resource that could not be found.
 */
namespace SelmeZa.Common.Exceptions;

internal class ResourceNotFoundException(string resName)
    : Exception($"Resource is not found: {resName}");
