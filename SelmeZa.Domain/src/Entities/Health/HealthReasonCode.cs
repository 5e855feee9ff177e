/*
 * Reasons behind a health verdict. They are numbered explicitly from 1, so stored values stay
 * fixed when members are added or moved. Because 0 matches no member, a default value carries no
 * reason.
 */
namespace SelmeZa.Domain.Entities.Health;

public enum HealthReasonCode
{
    HiddenByBridge = 1,
    HealthUnreadable = 2,
    InvalidData = 3,
    SpareBelowThreshold = 4,
    SpareBelowThresholdWarning = 5,
    SpareNearThreshold = 6,
    NoSpareThreshold = 7,
    ReliabilityDegraded = 8,
    ReadOnlyMode = 9,
    MediaErrors = 10,
    EnduranceWearing = 11,
    EnduranceExhausted = 12,
    TemperatureOutOfRange = 13,
    VolatileBackupFailed = 14,
    PersistentMemoryReadOnly = 15,

    /// <summary>
    /// The Ata-prefixed codes occupy 16 to 28 and follow the unprefixed codes.
    /// </summary>
    AtaAttributeBelowThreshold = 16,
    AtaAttributeRawValue = 17,
    AtaSmartStatusFailed = 18,
    AtaSelfTestFailed = 19,
    AtaSmartHiddenByBridge = 20,
    AtaSmartUnsupported = 21,
    AtaSmartDisabled = 22,
    AtaSmartUnreadable = 23,
    AtaAttributeWorstBelowThreshold = 24,
    AtaEnduranceWearing = 25,
    AtaEnduranceExhausted = 26,
    AtaTemperatureOverLimit = 27,
    AtaTemperatureOverLimitHistory = 28,
}
