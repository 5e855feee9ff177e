using System.Runtime.Versioning;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Devices.Erase.SecureErase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.DriveConnection;
using SelmeZa.Infrastructure.Services.Devices.Access;

namespace SelmeZa.Infrastructure.Services.Devices.Erase.SecureErase;

/// <summary>
/// Opens drives for SECURITY ERASE UNIT over their known route, and watches their frozen state.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SecureEraseService(
    ILogger<SecureEraseService> logger,
    DriveRouteStore driveRoutes,
    DriveAccess driveAccess,
    IDeviceService deviceService) : ISecureEraseService
{
    public ISecureEraseDrive Open(DeviceInfo deviceInfo)
    {
        var connection = new HeldDriveConnection(deviceInfo.DevicePath);
        var access = RouteAccess.AtaSecurity(connection, driveRoutes.RouteOf(deviceInfo, logger));
        return new SecureEraseDrive(deviceInfo, access, connection, logger);
    }

    public IFrozenWatch OpenFrozenWatch(DeviceInfo deviceInfo)
        => new FrozenWatch(deviceInfo, deviceService, logger, driveAccess.OpenAtaSecurity);
}

/// <summary>
/// One SECURITY ERASE UNIT: a user password is set, ERASE PREPARE and ERASE UNIT follow at once.
/// A completed erase leaves security disabled; after a failure the password is taken off again
/// where the drive still takes it, otherwise the drive keeps it and the user is told it.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class SecureEraseDrive : ISecureEraseDrive
{
    private const uint COMMAND_TIMEOUT_SECONDS = 30;
    // Used when the drive reports no erase time.
    private const int DEFAULT_ERASE_MINUTES = 120;
    private const int PASSWORD_LENGTH = 8;
    private const string PASSWORD_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private readonly DeviceInfo __DeviceInfo;
    private readonly IAtaSecurityAccess? __Access;
    private readonly HeldDriveConnection __Connection;
    private readonly ILogger __Logger;

    public SecureEraseDrive(DeviceInfo deviceInfo, IAtaSecurityAccess? access, HeldDriveConnection connection, ILogger logger)
    {
        __DeviceInfo = deviceInfo;
        __Access = access;
        __Connection = connection;
        __Logger = logger;
        Password = new string(RandomNumberGenerator.GetItems<char>(PASSWORD_CHARACTERS, PASSWORD_LENGTH));
    }

    /// <summary>
    /// The user password set for the erase; it stays on the drive only when the erase fails and
    /// it can't be taken off.
    /// </summary>
    public string Password { get; }

    public bool IsGone => __Connection.IsGone;

    public int EstimatedMinutes(SecureEraseMode mode)
    {
        var state = __Access?.ReadState();
        int minutes = mode == SecureEraseMode.Enhanced ? state?.EnhancedEraseMinutes ?? 0 : state?.NormalEraseMinutes ?? 0;
        return minutes > 0 ? minutes : DEFAULT_ERASE_MINUTES;
    }

    public SecureEraseResult Erase(SecureEraseMode mode)
    {
        if (__Access is null)
        {
            __Logger.LogError("SECURE ERASE: no ATA route to {Model}", __DeviceInfo.Model);
            return SecureEraseResult.NotStarted;
        }

        if (__Access.ReadState() is not { } state)
        {
            __Logger.LogError("SECURE ERASE: can't read security state of {Model}", __DeviceInfo.Model);
            return SecureEraseResult.Failed;
        }

        if (Reject(state, mode) is { } rejected)
            return rejected;

        int minutes = EstimatedMinutes(mode);
        // ERASE UNIT answers only when the erase is over; twice the drive's own estimate is given.
        uint eraseTimeout = (uint)Math.Min(uint.MaxValue, (long)minutes * 60 * 2);

        if (!__Access.TrySend(AtaSecurityOperation.SetPassword, mode, Password, COMMAND_TIMEOUT_SECONDS, out var failure))
        {
            __Logger.LogError("SECURE ERASE: SECURITY SET PASSWORD refused by {Model}. Transport => {Transport}, Failure => {Failure}", __DeviceInfo.Model, __Access.Transport, failure);
            return SecureEraseResult.Failed;
        }

        if (!__Access.TrySend(AtaSecurityOperation.ErasePrepare, mode, Password, COMMAND_TIMEOUT_SECONDS, out failure)
            || !__Access.TrySend(AtaSecurityOperation.EraseUnit, mode, Password, eraseTimeout, out failure))
        {
            __Logger.LogError("SECURE ERASE: {Mode} erase failed on {Model}. Transport => {Transport}, Failure => {Failure}", mode, __DeviceInfo.Model, __Access.Transport, failure);
            return TakePasswordOff(mode) ? SecureEraseResult.Failed : SecureEraseResult.FailedWithPasswordSet;
        }

        __Logger.LogInformation("SECURE ERASE: {Mode} erase completed on {Model}", mode, __DeviceInfo.Model);
        return SecureEraseResult.Success;
    }

    private SecureEraseResult? Reject(AtaSecurityState state, SecureEraseMode mode)
    {
        if (!state.Supported || mode == SecureEraseMode.Enhanced && !state.EnhancedSupported)
        {
            __Logger.LogError("SECURE ERASE: {Mode} erase not supported by {Model}", mode, __DeviceInfo.Model);
            return SecureEraseResult.NotStarted;
        }

        if (state.Frozen)
        {
            __Logger.LogError("SECURE ERASE: security frozen on {Model}", __DeviceInfo.Model);
            return SecureEraseResult.SecurityFrozen;
        }

        if (state.Locked)
        {
            __Logger.LogError("SECURE ERASE: {Model} is locked by a password", __DeviceInfo.Model);
            return SecureEraseResult.SecurityLocked;
        }

        if (state.CountExpired)
        {
            __Logger.LogError("SECURE ERASE: password attempts exhausted on {Model}", __DeviceInfo.Model);
            return SecureEraseResult.SecurityCountExpired;
        }

        return null;
    }

    private bool TakePasswordOff(SecureEraseMode mode)
    {
        if (__Access!.TrySend(AtaSecurityOperation.DisablePassword, mode, Password, COMMAND_TIMEOUT_SECONDS, out var failure))
            return true;

        __Logger.LogError("SECURE ERASE: password stays set on {Model}. Failure => {Failure}", __DeviceInfo.Model, failure);
        return false;
    }

    public void Dispose() => __Connection.Dispose();
}
