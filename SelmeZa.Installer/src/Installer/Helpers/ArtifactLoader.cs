/*
 * Finds a manifest resource in the entry assembly whose name ends with the requested artifact name
 * and returns an open stream over it. The caller owns and disposes that stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelmeZa.Installer.Helpers;

public static class ArtifactLoader
{
    public static Stream GetArtifactStream(string artifactName) {
        Stream? artifactStream = null;
        try {
            // The payload is embedded in the setup program, not in this library.
            var executingAssembly = Assembly.GetEntryAssembly()!;
            var resources = executingAssembly.GetManifestResourceNames();
            // Matching is by suffix, so "setup.zip" matches "App.Payload.setup.zip". If two
            // resource names share the suffix, SingleOrDefault throws rather than picking one, and
            // the catch below rethrows after disposing.
            var expectedArtifactName = resources.SingleOrDefault(x => x.EndsWith(artifactName));
            if (string.IsNullOrEmpty(expectedArtifactName)) {
                throw new ApplicationException("Can't find resource file");
            }

            artifactStream = executingAssembly.GetManifestResourceStream(expectedArtifactName);
            if (artifactStream is null) {
                throw new ApplicationException("Can't read resource file");
            }

            return artifactStream;
        }
        catch {
            artifactStream?.Dispose();
            throw;
        }
    }
}
