/*
 * Checks the verdict and reasons DriveHealthEvaluator gives for one SATA drive reading. The
 * reading varies only the overall SMART status and the normalized value of attribute 5, whose
 * threshold is 36.
 */
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Domain.Entities.Health;
using SelmeZa.Domain.Entities.Snapshots;
using SelmeZa.Domain.Services;
using Xunit;

namespace SelmeZa.Tests.BL;

public class DriveHealthEvaluatorTests
{
    /// <summary>
    /// The temperature attribute has a threshold of 0, so it never adds a reason; only attribute 5
    /// and the SMART status can change the outcome.
    /// </summary>
    private static DriveStateReading Reading(long reallocatedNormalized, bool smartPassed) => new()
    {
        ReadAtUtc = DateTime.UtcNow,
        Identity = new DriveIdentity
        {
            Model = "HDD", Serial = "S1", SizeInBytes = 1L << 40, BusType = StorageBusType.Sata,
            Firmware = "1", Nguid = "", Eui64 = "", Wwn = "", UsbBridge = null,
        },
        AtaAttributes =
        [
            new SmartAttributeInfo(5, "Reallocated_Sector_Ct", reallocatedNormalized, 100, 36, 0, "0"),
            new SmartAttributeInfo(194, "Temperature_Celsius", 65, 50, 0, 35, "35"),
        ],
        AtaLogs = new AtaHealthLogs { SmartStatusPassed = smartPassed },
    };

    [Fact]
    public void HealthySmart_IsGoodWithoutReasons()
    {
        // A value of 100 is above the threshold of 36 and SMART passes, so there are no reasons at
        // all.
        var assessment = DriveHealthEvaluator.Evaluate(Reading(100, true));

        Assert.Equal(DriveHealthVerdict.Good, assessment.Verdict);
        Assert.Empty(assessment.Reasons);
    }

    [Fact]
    public void FailingSmart_IsBadWithItsReasons()
    {
        // A value of 20 is below 36 and SMART fails, so both reasons are expected.
        var assessment = DriveHealthEvaluator.Evaluate(Reading(20, false));

        Assert.Equal(DriveHealthVerdict.Bad, assessment.Verdict);
        // The order is fixed: the SMART status reason comes first, then the attribute reason.
        Assert.Equal([HealthReasonCode.AtaSmartStatusFailed, HealthReasonCode.AtaAttributeBelowThreshold],
            assessment.Reasons.Select(it => it.Code));
        // The attribute reason's arguments are strings holding the id, the name, the current value
        // and the threshold.
        Assert.Equal(["5", "Reallocated_Sector_Ct", "20", "36"], assessment.Reasons[1].Args);
    }
}
