/*
 * IOException whose message is the path passed in, raised for a file that already exists.
 */
using System.IO;

namespace SelmeZa.Common.Exceptions;

public class FileExistException(string path) : IOException(path)
{
}
