using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;
using SelmeZa.Infrastructure.Native.ATA.Security;
using SelmeZa.Infrastructure.Native.Storage;
using SelmeZa.Infrastructure.Services.Devices.Access;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Removes an ATA User password.
///
/// SECURITY UNLOCK runs first. When the drive is frozen or its attempt counter
/// is exhausted we stop and the drive is NOT touched. Only a drive that is
/// unlocked gets the permanent SECURITY DISABLE PASSWORD, and only then do we
/// say it was removed.
/// </summary>
[SupportedOSPlatform("windows")]
public class AtaUnlockService : IAtaUnlockService
{
    /// <summary>
    /// Same timeout, in seconds, for both the unlock and the disable command.
    /// </summary>
    private const uint OperationTimeoutSeconds = 30;

    private readonly ILogger __Logger;
    private readonly Func<DeviceInfo, IAtaSecurityAccess?> __AccessFor;
    private readonly Action<string> __ForgetIdentity;
    private readonly Func<string, IDisposable> __HoldDrive;
    private readonly Func<string, bool> __UpdateProperties;
    private readonly Func<string, bool> __IsConnected;

    public AtaUnlockService(ILogger<AtaUnlockService> logger, ISetupApiService setupApiService, DriveAccess driveAccess)
        : this(logger, driveAccess.OpenAtaSecurity, setupApiService.ForgetIdentity, DriveReadHold.Open, WinStorageDevice.TryUpdateProperties,
               devicePath => WinStorageDevice.TryGetDeviceNumber(devicePath, out _))
    {
    }

    /// <summary>
    /// Every device action comes in as a delegate, so the logic can run without a real drive; the
    /// public constructor wires these to the Windows implementations.
    /// </summary>
    internal AtaUnlockService(ILogger logger, Func<DeviceInfo, IAtaSecurityAccess?> accessFor, Action<string> forgetIdentity,
                              Func<string, IDisposable> holdDrive, Func<string, bool> updateProperties, Func<string, bool> isConnected)
    {
        __Logger = logger;
        __AccessFor = accessFor;
        __ForgetIdentity = forgetIdentity;
        __HoldDrive = holdDrive;
        __UpdateProperties = updateProperties;
        __IsConnected = isConnected;
    }

    /// <summary>
    /// A refusal on a drive that is no longer connected is answered NotAttached.
    /// </summary>
    public AtaUnlockOutcome Unlock(DeviceInfo deviceInfo, string password)
    {
        var outcome = UnlockConnected(deviceInfo, password);
        // Only refusals are rechecked against the connection; a success or a state-based answer
        // such as Frozen is returned as it is, even if the drive has since gone.
        if ((outcome is AtaUnlockOutcome.WrongPassword or AtaUnlockOutcome.Failed)
            && !__IsConnected(deviceInfo.DevicePath))
        {
            // refused and the drive is already gone
            __Logger.LogError("ATA UNLOCK: {Model} is gone. Outcome => {Outcome}", deviceInfo.Model, outcome);
            return AtaUnlockOutcome.DriveNotFound;
        }
        return outcome;
    }

    private AtaUnlockOutcome UnlockConnected(DeviceInfo deviceInfo, string password)
    {
        if (!AtaPasswordRule.IsValid(password))
        {
            __Logger.LogError("ATA UNLOCK: invalid password for {Model}", deviceInfo.Model);
            return AtaUnlockOutcome.WrongPassword;
        }
        // A negative device number gives no access route, and this is reported as Failed before
        // any hold is taken or any command is sent.
        var access = deviceInfo is { DeviceNumber: >= 0 } ? __AccessFor(deviceInfo) : null;
        if (access is null)
        {
            __Logger.LogError("ATA UNLOCK: no ATA route to {Model}", deviceInfo.Model);
            return AtaUnlockOutcome.Failed;
        }
        // Held across the state read and the unlock.
        using var _Hold = __HoldDrive(deviceInfo.DevicePath);
        var state = access.ReadState();
        // no state at all, reported as Failed so the UI never reads a dead read as a read of a locked drive
        if (state is null)
        {
            __Logger.LogError("ATA UNLOCK: can't read security state of {Model}", deviceInfo.Model);
            return AtaUnlockOutcome.Failed;
        }
        var rejected = Reject(deviceInfo, state.Value);
        if (rejected.HasValue)
        {
            return rejected.Value;
        }
        // Skipped when the drive is not locked, so an unlocked but still enabled drive goes
        // straight to the disable step without spending an unlock attempt.
        var unlocked = state.Value.Locked && TryUnlock(deviceInfo, access, password);
        if (state.Value.Locked && !unlocked)
        {
            // attempts may have run out with this call
            return access.ReadState() is { CountExpired: true } ? AtaUnlockOutcome.CountExpired : AtaUnlockOutcome.WrongPassword;
        }
        // Reached when the drive was unlocked by this call or was already unlocked; a locked drive
        // that refused the password has returned above.
        var outcome = DisablePassword(deviceInfo, access, password);
        if (unlocked)
        {
            // one rescan so the partitions return without a replug
            UpdateProperties(deviceInfo);
        }
        // Runs after every path that reaches the disable step, including DisableFailed, but not
        // after an early rejection other than not enabled.
        __ForgetIdentity(deviceInfo.DevicePath);
        return outcome;
    }

    /// <summary>
    /// Asks Windows to rescan the drive after it was unlocked.
    /// </summary>
    private void UpdateProperties(DeviceInfo deviceInfo)
    {
        if (!__UpdateProperties(deviceInfo.DevicePath))
        {
            __Logger.LogWarning("ATA UNLOCK: Windows rescan of {Model} failed, partitions appear after replug", deviceInfo.Model);
        }
    }

    /// <summary>
    /// Returns null when the drive may go on to unlock, and an outcome when it must be left
    /// untouched. The checks run in this order, so a drive that is both frozen and out of attempts
    /// is answered Frozen.
    /// </summary>
    private AtaUnlockOutcome? Reject(DeviceInfo deviceInfo, in AtaSecurityState state)
    {
        if (!state.Supported)
        {
            __Logger.LogError("ATA UNLOCK: security not supported by {Model}", deviceInfo.Model);
            return AtaUnlockOutcome.Failed;
        }
        // Security that is not enabled means there is no password to remove, so the drive is
        // reported as already unlocked and its identity is forgotten as on success.
        if (!state.Enabled)
        {
            __Logger.LogInformation("ATA UNLOCK: security not enabled on {Model}", deviceInfo.Model);
            __ForgetIdentity(deviceInfo.DevicePath);
            return AtaUnlockOutcome.NotLocked;
        }
        // a freeze is answered here and the drive is left alone
        if (state.Frozen)
        {
            __Logger.LogError("ATA UNLOCK: security frozen on {Model}", deviceInfo.Model);
            return AtaUnlockOutcome.Frozen;
        }
        // An exhausted counter only blocks a locked drive, because an unlocked drive can still
        // accept the disable command.
        if (state.Locked && state.CountExpired)
        {
            __Logger.LogError("ATA UNLOCK: password attempts exhausted on {Model}, power cycle needed", deviceInfo.Model);
            return AtaUnlockOutcome.CountExpired;
        }
        return null;
    }

    private bool TryUnlock(DeviceInfo deviceInfo, IAtaSecurityAccess access, string password)
    {
        if (access.TrySend(AtaSecurityOperation.Unlock, SecureEraseMode.Normal, password, OperationTimeoutSeconds, out var failure))
        {
            __Logger.LogInformation("ATA UNLOCK: SECURITY UNLOCK accepted by {Model}. Transport => {Transport}", deviceInfo.Model, access.Transport);
            return true;
        }
        __Logger.LogError("ATA UNLOCK: SECURITY UNLOCK refused by {Model}. Transport => {Transport}, Failure => {Failure}", deviceInfo.Model, access.Transport, failure);
        return false;
    }

    private AtaUnlockOutcome DisablePassword(DeviceInfo deviceInfo, IAtaSecurityAccess access, string password)
    {
        if (!access.TrySend(AtaSecurityOperation.DisablePassword, SecureEraseMode.Normal, password, OperationTimeoutSeconds, out var failure))
        {
            __Logger.LogError("ATA UNLOCK: SECURITY DISABLE PASSWORD refused by {Model}, locks again after power cycle. Transport => {Transport}, Failure => {Failure}", deviceInfo.Model, access.Transport, failure);
            return AtaUnlockOutcome.PasswordKept;
        }
        // the command was accepted, check that security is really off
        if (access.ReadState() is { Enabled: true })
        {
            __Logger.LogError("ATA UNLOCK: security still enabled on {Model} after SECURITY DISABLE PASSWORD", deviceInfo.Model);
            return AtaUnlockOutcome.PasswordKept;
        }
        __Logger.LogInformation("ATA UNLOCK: password removed from {Model}", deviceInfo.Model);
        return AtaUnlockOutcome.Unlocked;
    }
}
