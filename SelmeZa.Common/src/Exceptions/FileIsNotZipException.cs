/*
 * Message-only exception for a file that is not a zip archive.
 */
using System;

namespace SelmeZa.Common.Exceptions;

public class FileIsNotZipException(string message) : Exception(message)
{
}
