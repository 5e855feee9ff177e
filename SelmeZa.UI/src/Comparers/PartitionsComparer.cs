/*
 * Orders objects for a non-generic sort. ExtendedDeviceInfo values come before anything else, and
 * two non-extended values compare equal. Between two extended devices, one whose
 * MainInfo.Partitions is null goes after one that has a list. Otherwise they are ordered by the
 * first non-empty partition letter, and devices with no letter go last. GetFirstPartitionLetter
 * supplies that letter and returns '\0' when none is found.
 */
using System.Collections;
using System.Collections.Generic;
using SelmeZa.Domain.Entities;
using SelmeZa.UI.Utils;

namespace SelmeZa.UI.Comparers
{
    /// <summary>
		/// Řadí extended devices před ostatní, mezi sebou podle písmene prvního oddílu
    /// </summary>
    internal class PartitionsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is ExtendedDeviceInfo xExtended)
            {
                // If y is not extended, control falls through to the checks below, which put x
                // first.
                if (y is ExtendedDeviceInfo yExtended)
                {
                    var xPartitions = xExtended.MainInfo.Partitions;
                    var yPartitions = yExtended.MainInfo.Partitions;

                    if (xPartitions is null && yPartitions is null)
                    {
                        return 0;
                    }

                    if (xPartitions is null && !(yPartitions is null))
                    {
                        return 1;
                    }

                    if (!(xPartitions is null) && yPartitions is null)
                    {
                        return -1;
                    }

                    // Both lists are non-null here because the three null cases above have already
                    // returned.
                    var xFirstLetter = GetFirstPartitionLetter(xPartitions);
                    var yFirstLetter = GetFirstPartitionLetter(yPartitions);

                    if (xFirstLetter == '\0' && yFirstLetter == '\0')
                    {
                        return 0;
                    }

                    // '\0' marks a device with no lettered partition, so it sorts after any
                    // lettered one: letterless x against 'C' returns 1.
                    if (xFirstLetter == '\0')
                    {
                        return 1;
                    }

                    if (yFirstLetter == '\0')
                    {
                        return -1;
                    }

                    // Char comparison is ordinal, so case matters: 'C' (67) sorts before 'd'
                    // (100).
                    return xFirstLetter.CompareTo(yFirstLetter);
                }
            }

            // Here at most one side is extended, and that side sorts first.
            if (x is ExtendedDeviceInfo)
            {
                return -1;
            }

            if (y is ExtendedDeviceInfo)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Scans in enumeration order and returns the first character of the first Letter that is
        /// neither null nor empty. An empty sequence yields '\0'.
        /// </summary>
        private char GetFirstPartitionLetter(IEnumerable<PartitionInfo> partitions)
        {
            foreach (var partition in partitions)
            {
                if (!string.IsNullOrEmpty(partition.Letter))
                {
                    return partition.Letter[0];
                }
            }
            return '\0'; // Pokud žádný oddíl nemá písmeno
        }
    }
}
