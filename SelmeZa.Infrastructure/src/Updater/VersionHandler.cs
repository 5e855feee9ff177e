using System.Reflection;

namespace SelmeZa.Infrastructure.Updater
{
    public class VersionHandler
    {
        /// <summary>
        /// Computed once when the type is initialized, so the value stays the same for the life of
        /// the process.
        /// </summary>
        public static Version Version { get; } = GetCurrentVersion();

        private static Version GetCurrentVersion()
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                return fileVersion != null ? new Version(fileVersion.Version) : new Version("0.0.0.0");
            }
            catch
            {
                return new Version("0.0.0.0");
            }
        }
    }
}
