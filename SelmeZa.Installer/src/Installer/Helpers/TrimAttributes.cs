using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Installer.Helpers;

public static class TrimAttributes
{
    /// <summary>
    /// Members that popup templates reach by reflection: constructors, properties and methods.
    /// </summary>
    public const DynamicallyAccessedMemberTypes TrimmableMembers =
        DynamicallyAccessedMemberTypes.PublicConstructors |
        DynamicallyAccessedMemberTypes.PublicProperties |
        DynamicallyAccessedMemberTypes.PublicMethods;
}
