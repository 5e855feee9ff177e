namespace SelmeZa.Domain.Entities.Details;

/// <summary>
/// Represents ATA specific drive information.
/// </summary>
public sealed record class AtaDriveInfo
{
    /// <summary>
    /// Gets the firmware version of the device.
    /// </summary>
    public string Firmware { get; init; } = null!;

    /// <summary>
    /// Gets the rotation rate of the device.
    /// </summary>
    public int RotationRate { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device is a solid state drive
    /// based on rotation rate.
    /// </summary>
    public bool IsSolidState => RotationRate == 1;

    /// <summary>
    /// Gets a value indicating whether SMART is supported by the device.
    /// </summary>
    public bool IsSmartSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether SMART is enabled on the device.
    /// </summary>
    public bool IsSmartEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device is a rotating hard drive based
    /// on rotation rate.
    /// </summary>
    public bool IsRotating => RotationRate > 1;

    /// <summary>
    /// Gets the major version bit of the device.
    /// </summary>
    public int MajorVersionBit { get; init; }

    /// <summary>
    /// Gets the SATA revision bit of the device.
    /// </summary>
    public int SataRevisionBit { get; init; } = -1;

    /// <summary>
    /// Gets the maximum SATA generation supported by the device.
    /// </summary>
    /// <remarks>
    /// Defines the highest SATA generation the device is capable of using.
    /// </remarks>
    public int MaxSataGeneration { get; init; }

    /// <summary>
    /// Gets the current SATA generation in use by the device.
    /// </summary>
    /// <remarks>
    /// Indicates the active SATA generation, which may be lower than the maximum
    /// supported due to motherboard or cable limitations.
    /// </remarks>
    public int CurrentSataGeneration { get; init; }

    /// <summary>
    /// Gets a value indicating whether NCQ is supported by the device.
    /// </summary>
    public bool IsNcqSupported { get; init; }

    /// <summary>
    /// Gets the NCQ queue depth supported by the device.
    /// </summary>
    public int NcqQueueDepth { get; init; }

    /// <summary>
    /// Gets a value indicating whether TRIM is supported by the device.
    /// </summary>
    public bool IsTrimSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports deterministic read
    /// after TRIM.
    /// </summary>
    public bool IsDeterministicReadAfterTrim { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports zeroed read after
    /// TRIM.
    /// </summary>
    public bool IsZeroesReadAfterTrim { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports write cache.
    /// </summary>
    public bool IsWriteCacheSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's write cache is enabled.
    /// </summary>
    public bool IsWriteCacheEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports read look-ahead.
    /// </summary>
    public bool IsReadLookAheadSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's read look-ahead is enabled.
    /// </summary>
    public bool IsReadLookAheadEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports PUIS (Power-Up In
    /// Standby).
    /// </summary>
    public bool IsPuisSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's PUIS is enabled.
    /// </summary>
    public bool IsPuisEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports APM (Advanced Power
    /// Management).
    /// </summary>
    public bool IsApmSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's APM is enabled.
    /// </summary>
    public bool IsApmEnabled { get; init; }

    /// <summary>
    /// Gets the APM level of the device, if supported/enabled.
    /// </summary>
    public int ApmLevel { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports SCT (SMART Command
    /// Transport).
    /// </summary>
    public bool IsSctSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports SCT Error Recovery
    /// Control.
    /// </summary>
    public bool IsSctErrorRecoveryControlSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports SCT Feature Control.
    /// </summary>
    public bool IsSctFeatureControlSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports SCT Data Tables.
    /// </summary>
    public bool IsSctDataTablesSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports security features.
    /// </summary>
    public bool IsSecuritySupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's security features are
    /// enabled.
    /// </summary>
    public bool IsSecurityEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's security features are
    /// locked.
    /// </summary>
    public bool IsSecurityLocked { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device's security features are
    /// frozen.
    /// </summary>
    public bool IsSecurityFrozen { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports enhanced erase.
    /// </summary>
    public bool IsEnhancedEraseSupported { get; init; }

    /// <summary>
    /// Gets the estimated time (in minutes) required for a standard secure
    /// erase operation on the device.
    /// </summary>
    public int SecurityEraseMinutes { get; init; }

    /// <summary>
    /// Gets the estimated time (in minutes) required for an enhanced secure
    /// erase operation on the device.
    /// </summary>
    public int EnhancedSecurityEraseMinutes { get; init; }

    /// <summary>
    /// Gets a value indicating whether the security erase operation is
    /// open-ended.
    /// </summary>
    public bool IsSecurityEraseTimeOpenEnded { get; init; }

    /// <summary>
    /// Gets a value indicating whether the enhanced security erase operation
    /// is open-ended.
    /// </summary>
    public bool IsEnhancedSecurityEraseTimeOpenEnded { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports sanitization
    /// operations.
    /// </summary>
    public bool IsSanitizeSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports crypto scramble
    /// sanitization.
    /// </summary>
    public bool IsSanitizeCryptoScrambleSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports overwrite
    /// sanitization.
    /// </summary>
    public bool IsSanitizeOverwriteSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports block erase
    /// sanitization.
    /// </summary>
    public bool IsSanitizeBlockEraseSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports HPA (Host Protected
    /// Area).
    /// </summary>
    public bool IsHpaSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device supports AMA (Accessible Max
    /// Address).
    /// </summary>
    public bool IsAmaSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the device is in standby mode and
    /// awaiting a spin-up command.
    /// </summary>
    public bool IsAwaitingSpinUp { get; init; }
}
