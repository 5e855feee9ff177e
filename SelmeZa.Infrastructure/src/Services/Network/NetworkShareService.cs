/*
 * Connects to a UNC share through the Windows WNetAddConnection2 API as a temporary connection and
 * turns its Win32 error code into a NetworkShareConnectResult. An error 1219 counts as success
 * when Directory.Exists already sees the share, the same check IsAlreadyConnected uses.
 */
using System.Runtime.InteropServices;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Services.Network;

/// <summary>
/// Connects to SMB shares through WNetAddConnection2 and maps its Win32 error codes to connection
/// results.
/// </summary>
public class NetworkShareService : INetworkShareService
{
    private const int CONNECT_TEMPORARY = 0x00000004;

    private const int ERROR_SUCCESS = 0;
    private const int ERROR_ACCESS_DENIED = 5;
    private const int ERROR_INVALID_PASSWORD = 86;
    private const int ERROR_BAD_NETPATH = 53;
    private const int ERROR_BAD_NET_NAME = 67;
    private const int ERROR_NETNAME_DELETED = 64;
    private const int ERROR_NO_NET_OR_BAD_PATH = 1203;
    /// <summary>
    /// Windows returns 1219 when this session already holds a connection to the same server under
    /// different credentials.
    /// </summary>
    private const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
    private const int ERROR_LOGON_FAILURE = 1326;

    /// <summary>
    /// The native signature takes the password before the username, the reverse of
    /// TryConnectToShare's parameters, so the arguments must stay in this order.
    /// </summary>
    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string? password,
        string? username, int flags);

    public NetworkShareConnectResult TryConnectToShare(string remoteUNC, string username, string password)
    {
        // dwType 1 requests a disk resource; lpLocalName stays null, so no drive letter is mapped.
        var netResource = new NETRESOURCE
        {
            dwType = 1,
            lpRemoteName = remoteUNC
        };

        // CONNECT_TEMPORARY keeps the connection from being remembered for later logons.
        var result = WNetAddConnection2(ref netResource, password, username, CONNECT_TEMPORARY);

        // For example, 1326 maps to InvalidCredentials, and any code not listed maps to Failed.
        return result switch
        {
            ERROR_SUCCESS => NetworkShareConnectResult.Success,
            ERROR_SESSION_CREDENTIAL_CONFLICT when IsAlreadyConnected(remoteUNC) => NetworkShareConnectResult.Success,
            ERROR_ACCESS_DENIED => NetworkShareConnectResult.AccessDenied,
            ERROR_INVALID_PASSWORD or ERROR_LOGON_FAILURE => NetworkShareConnectResult.InvalidCredentials,
            ERROR_BAD_NETPATH or ERROR_NO_NET_OR_BAD_PATH or ERROR_BAD_NET_NAME or ERROR_NETNAME_DELETED =>
                NetworkShareConnectResult.PathNotFound,
            _ => NetworkShareConnectResult.Failed
        };
    }

    public bool IsAlreadyConnected(string shareRoot)
    {
        try
        {
            // Directory.Exists returning true is taken as proof of an active connection; any
            // exception counts as not connected.
            return Directory.Exists(shareRoot);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Field order and Unicode strings must match the native NETRESOURCEW layout that the Unicode
    /// entry point reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }
}
