using System.Text;

namespace SelmeZa.Installer.Helpers;

public static class StringBuilderExtensions
{
    public static void AppendWithAsArgument(this StringBuilder stringBuilder, string value)
    {
        // Add a space before the argument so the startup option is not immediately prefixed onto a path or ID.
        stringBuilder.Append($" /{value}");
    }
    
    /// <summary>
    /// Uses the same leading-space form as AppendWithAsArgument, so "Silent" becomes " /Silent".
    /// </summary>
    public static string WithAsArgument(this string value)
    {
        return " /" + value;
    }
}
