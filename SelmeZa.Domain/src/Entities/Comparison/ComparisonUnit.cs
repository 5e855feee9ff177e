/*
 * Units for presenting a compared value; Count is 0 and the default value.
 */
namespace SelmeZa.Domain.Entities.Comparison;

public enum ComparisonUnit
{
    Count,
    Bytes,
    Seconds,
    Minutes,
    Hours,
    Percent,
    Celsius,
    Flags,
    Raw,
    Normalized,
    OnOff,
    UsbSpeed,
    UsbPort,
    VidPid,
    Text,
    Consistency,
}
