/*
 * Builds a space-separated, letter-sorted list of partition letters, skipping empty letters; null
 * input gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelmeZa.Common.Extensions;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Helpers;

internal static class PartitionsHelper
{
    public static string GetPartitionsString(IEnumerable<PartitionInfo>? partitions)
    {
        if (partitions is null)
        {
            return string.Empty;
        }
        
        var sb = new StringBuilder();
        
        foreach (var partitionInfo in partitions.OrderBy(p => p.Letter).ToList())
        {
            if (!partitionInfo.Letter.IsEmpty())
            {
                // The separator goes only before the second and later letters, so C and D give "C
                // D".
                if (sb.Length > 0)
                    sb.Append(' ');

                sb.Append(partitionInfo.Letter);
            }
        }

        return sb.ToString();
    }
}
