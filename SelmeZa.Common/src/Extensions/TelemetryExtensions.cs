/*
 * Fluent setters that add named string properties to a TelemetryEvent and return the same instance
 * so calls can be chained. Enum, boolean and OS-name values are stored as lowercase text. Every
 * setter goes through WithProperty, which creates the property dictionary on first use.
 */
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.Common.Extensions;

/// <summary>
/// Provides helper methods for building <see cref="TelemetryEvent"/> instances pre-populated with common context properties.
/// </summary>
public static class TelemetryExtensions
{
    public static TelemetryEvent WithDistinctId(this TelemetryEvent telemetryEvent, [DisallowNull] string? distinctId) => telemetryEvent.WithProperty("distinct_id", distinctId);

    /// <summary>
    /// The client type is stored as its enum name in lowercase.
    /// </summary>
    public static TelemetryEvent WithUserClient(this TelemetryEvent telemetryEvent, ClientType clientType) => telemetryEvent.WithProperty("user_client", clientType.ToString().ToLowerInvariant());

    public static TelemetryEvent WithAppVersion(this TelemetryEvent telemetryEvent, [DisallowNull] string? appVersion) => telemetryEvent.WithProperty("app_version", appVersion);

    /// <summary>
    /// DisallowNull tells callers to pass a value; the OS name is lowercased before it is stored.
    /// </summary>
    public static TelemetryEvent WithOsName(this TelemetryEvent telemetryEvent, [DisallowNull] string? osName) => telemetryEvent.WithProperty("os", osName.ToLowerInvariant());

    /// <summary>
    /// Booleans are stored as "true" or "false".
    /// </summary>
    public static TelemetryEvent WithOfficialReleaseInformation(this TelemetryEvent telemetryEvent, bool isOfficialRelease) => telemetryEvent.WithProperty("is_official_release", isOfficialRelease.ToString().ToLowerInvariant());

    public static TelemetryEvent WithPortableInformation(this TelemetryEvent telemetryEvent, bool isPortable) => telemetryEvent.WithProperty("is_portable", isPortable.ToString().ToLowerInvariant());

    /// <summary>
    /// Adds the current UTC time as the <c>event_time</c> property in <c>yy-MM-dd HH:mm</c> format.
    /// </summary>
    public static TelemetryEvent WithEventTime(this TelemetryEvent telemetryEvent) => telemetryEvent.WithProperty("event_time", DateTimeOffset.UtcNow.ToString("yy-MM-dd HH:mm"));

    /// <summary>
    /// Dictionary.Add throws ArgumentException when a key is already present, so each With* method
    /// can be applied only once per event.
    /// </summary>
    public static TelemetryEvent WithProperty(this TelemetryEvent telemetryEvent, [DisallowNull] string key, [DisallowNull] string? value)
    {
        // The dictionary is created lazily, so an event that never receives a property keeps
        // Properties null.
        telemetryEvent.Properties ??= new Dictionary<string, string>();
        telemetryEvent.Properties.Add(key, value);
        return telemetryEvent;
    }
}
