/*
 * Reports whether the current Windows identity is in the built-in Administrators role, and throws
 * NotImplementedException on any other platform.
 */
using SelmeZa.Common.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelmeZa.Infrastructure.Services.Wrappers;

public class WinUserPermissionsService : IUserPermissionsService
{
    public bool IsAdministrator()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new NotImplementedException("Current platform is not Windows");
        }

        using WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
