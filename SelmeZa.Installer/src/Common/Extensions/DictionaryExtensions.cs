/*
 * Copies entries from a second string map into the first in place, skipping keys the first already
 * has, and returns the first so calls can chain.
 */
namespace SelmeZa.Common.Extensions;

public static class DictionaryExtensions
{
    public static Dictionary<string,string> AddRange(this Dictionary<string,string> dictionary, IReadOnlyDictionary<string, string> dictionary2)
    {
        foreach (var kvp in dictionary2)
        {
            if (!dictionary.TryGetValue(kvp.Key, out _))
            {
                dictionary[kvp.Key] = kvp.Value;
            }
        }

        return dictionary;
    }
}
