/*
 * Checks that FormatUsage, given two clone snapshots five minutes apart, reports only the read
 * part when the written counter did not change.
 */
using SelmeZa.BL.DriveDetails;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB.Snapshots;
using Xunit;

namespace SelmeZa.Tests.BL;

public class DriveHistoryFormatterTests
{
    private static DriveSnapshotEntity Snapshot(int minute, ulong read, ulong written) => new()
    {
        ProcessType = ProcessType.Clone,
        ReadAtUtc = new DateTime(2026, 1, 1, 10, minute, 0, DateTimeKind.Utc),
        NvmeHealth = new NvmeHealthRecord { DataUnitsRead = read, DataUnitsWritten = written },
    };

    [Fact]
    public void ACloneThatOnlyRead_ShowsTheReadPartAlone()
    {
        var usage = DriveHistoryFormatter.FormatUsage(Snapshot(0, 100, 50), Snapshot(5, 300, 50));

        // Read rises from 100 to 300 while written stays at 50, so one signed amount, a unit and
        // "read" are expected.
        Assert.Matches(@"^\+\S+ \S+ read$", usage);
    }
}
