/*
 * Converts process settings to and from strings, including by ProcessType, and extracts
 * RangeSettings from a serialized string.
 */
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface ISettingsSerializer
{
    string Serialize<T>(T settings);
    T Deserialize<T>(string settings);
    IProcessSettings DeserializeFor(ProcessType type, string settings);
    RangeSettings GetRangeSettings(string settings);
}
