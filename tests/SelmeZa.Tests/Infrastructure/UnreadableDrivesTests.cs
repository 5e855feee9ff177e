/*
 * Checks the shared record of unreadable drives. Several reasons can be held for one path, and the
 * newest one left is reported. Removing one reason falls back to the earlier one, and removing the
 * path clears them all. Each Add and Remove call raises Changed for that path.
 */
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Enums;
using Xunit;

namespace SelmeZa.Tests.Infrastructure;

public class UnreadableDrivesTests
{
    [Fact]
    public void UnreadableDrives_ReportTheNewestReasonLeftAndTellOfEachChange()
    {
        using var host = new InfrastructureHost();
        var drives = host.Get<IUnreadableDrives>();
        // The same instance comes back each time, so every user of the service shares one record.
        Assert.Same(drives, host.Get<IUnreadableDrives>());
        var changed = new List<string>();
        drives.Changed += (_, path) => changed.Add(path);

        drives.Add("emu://e1", UnreadableReason.AtaLocked);
        drives.Add("emu://e1", UnreadableReason.Sanitizing);
        Assert.Equal(UnreadableReason.Sanitizing, drives.ReasonOf("emu://e1"));
        // A path that was never added reports None rather than failing.
        Assert.Equal(UnreadableReason.None, drives.ReasonOf("emu://e2"));

        drives.Remove("emu://e1", UnreadableReason.Sanitizing);
        Assert.Equal(UnreadableReason.AtaLocked, drives.ReasonOf("emu://e1"));

        drives.Remove("emu://e1");
        Assert.Equal(UnreadableReason.None, drives.ReasonOf("emu://e1"));
        // Two Adds and two Removes raise Changed four times for this path, once per call.
        Assert.Equal(4, changed.Count(it => it == "emu://e1"));
    }
}
