/*
 * Reads the file version attribute once, on first use of the class, from the entry assembly or
 * from this assembly when there is none. A missing attribute or any parse error yields 0.0.0.0.
 */
using System;
using System.Reflection;

namespace SelmeZa.Infrastructure.Updater
{
    public class VersionHandler
    {
        public static Version Version { get; } = GetCurrentVersion();

        private static Version GetCurrentVersion()
        {
            try
            {
                return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetCustomAttribute<AssemblyFileVersionAttribute>() is { } fileVersionAttribute ?
                    new Version(fileVersionAttribute.Version) : new Version("0.0.0.0");
            }
            catch
            {
                return new Version("0.0.0.0");
            }
        }
    }
}
