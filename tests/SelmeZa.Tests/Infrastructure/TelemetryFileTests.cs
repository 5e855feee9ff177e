/*
 * With the /TelemetryFileMode switch, sending an event succeeds without a network. The event is
 * appended as one JSON line to telemetry-events.ndjson in the log folder, with snake_case names
 * for event_name and properties.
 */
using System.Text.Json;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Models;
using Xunit;

namespace SelmeZa.Tests.Infrastructure;

public class TelemetryFileTests
{
    [Fact]
    public async Task TelemetryFileMode_AppendsEachEventAsAJsonLine()
    {
        using var host = new InfrastructureHost(null, "/TelemetryFileMode");
        var telemetry = host.Get<ITelemetryService>();
        // Init runs before the first send, and the file is expected only after the send.
        telemetry.Init();

        var result = await telemetry.SendEventImmediately(new TelemetryEvent("Test_Event", new() { ["key"] = "value" }));
        Assert.True(result.IsSuccess);

        var lines = File.ReadAllLines(Path.Combine(host.Get<IDirectoriesService>().GetLogDirectoryPath(), "telemetry-events.ndjson"));
        // Assert.Single requires exactly one line, so one event writes one line.
        using var line = JsonDocument.Parse(Assert.Single(lines));
        Assert.Equal("Test_Event", line.RootElement.GetProperty("event_name").GetString());
        Assert.Equal("value", line.RootElement.GetProperty("properties").GetProperty("key").GetString());
    }
}
