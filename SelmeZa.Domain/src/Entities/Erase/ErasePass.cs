/*
 * One erase pass, which is a hex fill pattern, random data or a verification pass, stored as flags
 * plus an optional pattern.
 */
using System.Text.Json.Serialization;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Domain.Entities.Erase;

// One pass of an erasure plan.
public sealed record ErasePass
{
    public string? Pattern { get; init; }
    public bool IsVerify { get; init; }
    public bool IsRandom { get; init; }

    /// <summary>
    /// Kind is derived, so it is not serialized. Verify takes precedence over Random, and a pass
    /// with no flags and no pattern also counts as Random.
    /// </summary>
    [JsonIgnore]
    public ErasePassKind Kind => IsVerify ? ErasePassKind.Verify
        : IsRandom ? ErasePassKind.Random
        : Pattern is not null ? ErasePassKind.Pattern
        : ErasePassKind.Random;

    public static ErasePass Hex(string pattern) => new() { Pattern = pattern };

    public static ErasePass Random() => new() { IsRandom = true };

    public static ErasePass Verify() => new() { IsVerify = true };
}
