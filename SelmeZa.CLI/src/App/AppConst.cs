namespace SelmeZa.CLI.App;

public static class AppConst
{
    /// <summary>
    /// "net use" pasted into the arguments: a share is connected with --share-user/--share-pass.
    /// </summary>
    public const string NET_COMMAND = "net";
    public const string NET_SUBCOMMAND = "use";
}
