/*
 * Makes a network path usable before it is accessed; a local path returns true at once. For a
 * network path it reduces the path to its share root and strips verbatim prefixes. It then probes
 * the host on SMB port 445 and skips connecting if the share is already connected. Otherwise it
 * asks the client for credentials when no username was given and connects. Each failure is logged,
 * shown to the client as a localized message, and returned as false.
 */
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Helpers;
using Microsoft.Extensions.Logging;

namespace SelmeZa.Infrastructure.Services.Network;

public class NetworkShareConnector(
    ILogger<NetworkShareConnector> logger,
    INetworkShareService networkShareService,
    INetworkChecker networkChecker)
{
    private readonly ILogger<NetworkShareConnector> __Logger = logger;
    private readonly INetworkShareService __NetworkShareService = networkShareService;
    private readonly INetworkChecker __NetworkChecker = networkChecker;

    public bool EnsureConnected(string path, string username, string password, IClient client)
    {
        if (!NetworkShareExtensions.IsNetworkPath(path))
            return true;

        // The normalized root, not the full path, is what the probe, the already-connected check
        // and the connect call all receive.
        var shareRoot = NormalizeAndDropUncPrefix(NetworkShareExtensions.GetShareRoot(path));

        // An unreachable host is reported as a connection failure before any credentials are asked for.
        if (!IsRemoteShareReachable(shareRoot))
        {
            var unreachableMessage = Str.Get("NetworkShare_ConnectionFailed");
            __Logger.LogError(unreachableMessage);

            client.Message(Domain.Entities.UserInteraction.MessageType.Error, unreachableMessage);
            return false;
        }

        if (__NetworkShareService.IsAlreadyConnected(shareRoot))
        {
            __Logger.LogInformation("Already connected to network share: {Share}", shareRoot);
            return true;
        }

        // Prompts run only when the username is empty. A supplied username with an empty password
        // is passed on without asking. With no username, a password that was passed in is kept and
        // only the username is requested.
        if (string.IsNullOrEmpty(username))
        {
            client.Message(Domain.Entities.UserInteraction.MessageType.Warning,
                Str.Get("NetworkShare_CredentialsRequired", shareRoot));

            username = client.RequestInput(Str.Get("NetworkShare_UsernamePrompt"), secure: false);
            if (!password.HasText())
                password = client.RequestInput(Str.Get("NetworkShare_PasswordPrompt"), secure: true);
        }

        var result = __NetworkShareService.TryConnectToShare(shareRoot, username, password);
        if (result == Domain.Enums.NetworkShareConnectResult.Success)
        {
            __Logger.LogInformation("Connected to network share: {Share}", shareRoot);
            return true;
        }

        // Results not listed here fall back to the generic failure message, the same text shown
        // for an unreachable host.
        var messageKey = result switch
        {
            Domain.Enums.NetworkShareConnectResult.AccessDenied => "NetworkShare_AccessDenied",
            Domain.Enums.NetworkShareConnectResult.InvalidCredentials => "NetworkShare_InvalidCredentials",
            Domain.Enums.NetworkShareConnectResult.PathNotFound => "NetworkShare_PathNotFound",
            _ => "NetworkShare_ConnectionFailed"
        };

        __Logger.LogError("Failed to connect to network share {Share}: {Reason}", shareRoot, result);
        client.Message(Domain.Entities.UserInteraction.MessageType.Error, Str.Get(messageKey, shareRoot));

        return false;
    }

    // A share root is an SMB UNC path (\\host\share...); probe host:445 so a host that is down or
    // firewalled is caught here instead of surfacing later as a credential failure.
    private bool IsRemoteShareReachable(string shareRoot)
    {
        // For a UNC string such as \\server\share, Uri reports IsUnc and a Host of "server". A
        // drive path or an unparsable string counts as unreachable.
        if (!Uri.TryCreate(shareRoot, UriKind.RelativeOrAbsolute, out var uri) || !uri.IsUnc)
            return false;

        // Blocks on the asynchronous check, so the calling thread can wait up to the three-second
        // timeout.
        return __NetworkChecker.IsReachable(uri.Host, port: 445, timeoutMs: 3000)
            .GetAwaiter()
            .GetResult();
    }

    // Turns forward slashes into backslashes and strips the verbatim \\?\ and \\.\ prefixes
    // (including \\?\UNC\), leaving a plain UNC or drive path.
    private static string NormalizeAndDropUncPrefix(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;

        var candidate = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // Example: \\?\UNC\server\share has \\?\UNC\ as its first eight characters, so it becomes
        // \\server\share.
        if (IsStartsWithUncPrefix(candidate))
            return @"\\" + candidate[8..];

        if (!candidate.StartsWith(@"\\?\", StringComparison.Ordinal) && !candidate.StartsWith(@"\\.\", StringComparison.Ordinal))
            return candidate;

        // After the four-character prefix, a colon at index 5 marks a drive letter: \\?\C:\data
        // becomes C:\data, while \\.\server\share becomes \\server\share.
        return candidate.Length > 5 && candidate[5] == ':'
            ? candidate[4..]
            : @"\\" + candidate[4..];
    }

    /// <summary>
    /// Matches \\?\UNC\ or \\.\UNC\ character by character, with UNC in upper case only. The length
    /// test guarantees that index 7 exists.
    /// </summary>
    private static bool IsStartsWithUncPrefix(ReadOnlySpan<char> path) =>
        path.Length > 7 && path[0] == '\\' && path[1] == '\\' && (path[2] == '?' || path[2] == '.') &&
        path[3] == '\\' && path[4] == 'U' && path[5] == 'N' && path[6] == 'C' && path[7] == '\\';
}
