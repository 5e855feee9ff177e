using System.Linq;

using SelmeZa.Common.Extensions;

namespace SelmeZa.Installer.Helpers;

public static class StartupArguments
{
    /// <summary>
    /// Indicates whether the application is starting for uninstall.
    /// </summary>
    public static bool Uninstall { get; private set; }

    /// <summary>
    /// Indicates whether the application is starting without displaying UI controls.
    /// </summary>
    public static bool NoUI { get; private set; }

    /// <summary>
    /// Indicates whether the application is starting in silent mode.
    /// </summary>
    /// <remarks>This is an alternative for <see cref="Silent" /> property.</remarks>
    public static bool S { get; private set; }

    /// <summary>
    /// Indicates whether the application is starting in silent mode.
    /// </summary>
    public static bool Silent { get; private set; }

    /// <summary>
    /// Indicates whether the application is starting for update only
    /// and not to display the installer itself.
    /// </summary>
    public static bool Update { get; private set; }

    /// <summary>
    /// Indicates whether the user data should be also removed during uninstallation.
    /// </summary>
    public static bool RemoveUserData { get; private set; }

    /// <summary>
    /// Represents the location of the app installer.
    /// </summary>
    /// <remarks>This is an alternative for <see cref="InstallLocation" /> property.</remarks>
    public static string D { get; private set; }

    /// <summary>
    /// Represents the location of the app installer.
    /// </summary>
    public static string InstallLocation { get; private set; }

    /// <summary>
    /// Represents the new location for the application installer, 
    /// which will be the new target installation directory.
    /// </summary>
    public static string NewInstallLocation { get; private set; }

    /// <summary>
    /// Indicates that it is relaunching due to elevated mode.
    /// </summary>
    public static bool Elevated { get; private set; }

    /// <summary>
    /// Indicates whether the continue action to install should be run automatically.
    /// </summary>
    public static bool ContinueInstall { get; private set; }

    /// <summary>
    /// Indicates whether the continue action to uninstall should be run automatically.
    /// </summary>
    public static bool ContinueUninstall { get; private set; }

    /// <summary>
    /// Indicates whether the update popup should be suppressed. 
    /// </summary>
    public static bool NoUP { get; private set; }

    /// <summary>
    /// Indicates whether the test mode is enabled. 
    /// </summary>
    public static bool IsTestMode { get; private set; }

    /// <summary>
    /// Indicates whether the error output should be sent to the file. 
    /// </summary>
    public static bool TelemetryFileMode { get; private set; }

    /// <summary>
    /// Indicates whether the installer is running as a result of the reinstall operation.
    /// </summary>
    public static bool IsReinstall { get; private set; }

    /// <summary>
    /// If not empty, defines the install start time value when restarting the installer for elevation
    /// and loading the install finish telemetry.
    /// </summary>
    public static string InstallStartTime { get; private set; }

    public static string UninstallReasons { get; private set; }

    public static bool Help { get; private set; }

    /// <summary>
    /// Reads every option from args in one pass. Names match case-insensitively with either a '-'
    /// or '/' prefix. Options that are absent become false or null, so calling this again replaces
    /// all earlier results.
    /// </summary>
    public static void Parse(string[] args)
    {
        Uninstall = HasArgument(nameof(Uninstall), args);
        Silent = HasArgument("S", args) || HasArgument(nameof(Silent), args);
        NoUI = HasArgument(nameof(NoUI), args);
        Update = HasArgument(nameof(Update), args);
        RemoveUserData = HasArgument(nameof(RemoveUserData), args);
        // When both forms carry a value, the short "D" form wins over InstallLocation.
        InstallLocation = GetArgumentValue("D", args) ?? GetArgumentValue(nameof(InstallLocation), args);
        NewInstallLocation = GetArgumentValue(nameof(NewInstallLocation), args);
        Elevated = HasArgument(nameof(Elevated), args);
        ContinueInstall = HasArgument(nameof(ContinueInstall), args);
        ContinueUninstall = HasArgument(nameof(ContinueUninstall), args);
        NoUP = HasArgument(nameof(NoUP), args);
        IsTestMode = HasArgument(nameof(IsTestMode), args);
        TelemetryFileMode = HasArgument(nameof(TelemetryFileMode), args);
        IsReinstall = HasArgument(nameof(IsReinstall), args);
        InstallStartTime = GetArgumentValue(nameof(InstallStartTime), args);
        UninstallReasons = GetArgumentValue(nameof(UninstallReasons), args);
        // Any of "/?", "/help" or "/h", or their '-' forms, sets Help.
        Help = HasArgument("?", args) || HasArgument("help", args) || HasArgument("h", args);
    }

    /// <summary>
    /// Flags need an exact match, so "/Silent=1" does not set Silent. Null or whitespace-only
    /// entries are ignored.
    /// </summary>
    private static bool HasArgument(string argument, string[] arguments)
    {
        var a = argument.ToLowerInvariant();
        return arguments.Any(n => !string.IsNullOrWhiteSpace(n) && (n.ToLowerInvariant() == $"-{a}" || n.ToLowerInvariant() == $"/{a}"));
    }

    /// <summary>
    /// Takes the first argument that starts with the option name. Returns the text after its first
    /// '=', or after its first ':' when there is no '='. Both "/D=C:\Apps" and "/D:C:\Apps" give
    /// "C:\Apps", and "/D=" gives an empty string. Returns null when nothing matches.
    /// </summary>
    private static string GetArgumentValue(string argument, string[] arguments)
    {
        var a = argument.ToLowerInvariant();
        foreach (var n in arguments)
        {
            if (n.IsEmpty())
            {
                continue;
            }

            var arg = n.ToLowerInvariant();
            
            // A bare "/D" with no separator carries no value, so the search moves on to later
            // arguments.
            if (arg != $"-{a}" && arg != $"/{a}")
            {
                if (!arg.StartsWith($"-{a}") && !arg.StartsWith($"/{a}"))
                {
                    continue;
                }

                var splitIndex = n.IndexOf('=');

                if (splitIndex == - 1)
                {
                    splitIndex = n.IndexOf(':');
                }
                
                if (splitIndex > -1)
                {
                    // The value is cut from the original argument, so it keeps its case even
                    // though the name is matched case-insensitively.
                    return n[(splitIndex + 1)..];
                }
            }
        }

        return null;
    }
}
