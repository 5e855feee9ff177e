/*
 * Fluent helpers that stamp string properties onto a telemetry event. Each one goes through
 * WithProperty, which creates the property collection on first use, adds the pair to that same
 * event and returns it, so calls chain on one object. Enum and boolean values are lowercased, so
 * true is stored as "true" rather than "True". The event time is the current UTC moment formatted
 * with a two-digit year and minute precision.
 */
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Extensions;

public static class TelemetryExtensions
{
    public static TelemetryEvent WithDistinctId(this TelemetryEvent telemetryEvent, string distinctId)
    {
        return telemetryEvent.WithProperty("distinct_id", distinctId);
    }

    public static TelemetryEvent WithUserClient(this TelemetryEvent telemetryEvent, ClientType clientType)
    {
        return telemetryEvent.WithProperty("user_client", clientType.ToString().ToLowerInvariant());
    }

    public static TelemetryEvent WithAppVersion(this TelemetryEvent telemetryEvent, string appVersion)
    {
        return telemetryEvent.WithProperty("app_version", appVersion);
    }

    public static TelemetryEvent WithOsName(this TelemetryEvent telemetryEvent, string osName)
    {
        return telemetryEvent.WithProperty("os", osName.ToLowerInvariant());
    }

    public static TelemetryEvent WithOfficialReleaseInformation(this TelemetryEvent telemetryEvent, bool isOfficialRelease)
    {
        return telemetryEvent.WithProperty("is_official_release", isOfficialRelease.ToString().ToLowerInvariant());
    }

    public static TelemetryEvent WithPortableInformation(this TelemetryEvent telemetryEvent, bool isPortable)
    {
        return telemetryEvent.WithProperty("is_portable", isPortable.ToString().ToLowerInvariant());
    }

    public static TelemetryEvent WithEventTime(this TelemetryEvent telemetryEvent)
    {
        return telemetryEvent.WithProperty("event_time", DateTimeOffset.UtcNow.ToString("yy-MM-dd HH:mm"));
    }

    public static TelemetryEvent WithProperty(this TelemetryEvent telemetryEvent, string key, string value)
    {
        // Created lazily so an event built without any properties still accepts its first one.
        telemetryEvent.Properties ??= [];
        telemetryEvent.Properties.Add(key, value);
        return telemetryEvent;
    }
}
