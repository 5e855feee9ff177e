/*
 * Shared console colors; CliHelper's help style spells the first two by their markup names.
 */
using Spectre.Console;

namespace SelmeZa.CLI;

public static class CliConstants
{
    public static readonly Color PrimaryColor = Color.MediumPurple1;
    public static readonly Color SecondaryColor = Color.Aquamarine3;
    public static readonly Color WarningColor = Color.Yellow;
}
