/*
 * Classifies the running Windows version; both Windows 10 and 11 report major version 10, so
 * Windows 11 is told apart by build number.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeZa.Common.Helpers;

public class PlatformVersionHelper
{
    public static bool IsWindows10OrWindows11()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return false;
        }

        return Environment.OSVersion.Version.Major == 10;
    }

    public static bool IsWindows11()
    {
        Version version = Environment.OSVersion.Version;
        return version.Major == 10 && version.Build >= 22000;
    }
}
