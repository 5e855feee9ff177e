/*
 * Holds the deserialized update manifest: a signature plus rules. Each rule can describe an app
 * package and an installer package by URL, version, minimum version it can be updated from, and
 * hex checksum.
 */
namespace SelmeZa.Infrastructure.Updater
{
    public class UpdateVersionData
    {
        public UpdateRule[] Rules { get; init; }
        public string Signature { get; init; }
    }

    public class UpdateRule
    {
        public UpdateAppData App { get; init; }
        public UpdateAppData Installer { get; init; }
        public bool IsEnabled { get; init; }
    }

    public class UpdateAppData
    {
        public string DownloadUrl { get; init; }
        public Version Version { get; init; }
        public Version MinimumRequiredVersionToUpdate { get; init; }
        public string Checksum { get; init; }
    }
}
