using System.Globalization;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides helper methods for size unit conversions, formatting, parsing, and unit validation.
    /// </summary>
    public static class SizeHelper
    {
        #region Private fields

        /// <summary>
        /// Decimal base: GB here is 1,000,000,000 bytes, not 2^30. The fields below are initialized
        /// in textual order, each from the one above it. Moving GB, MB or KB above TB would make it
        /// read TB as 0.
        /// </summary>
        private const double ONE_K = 1000.0;
        #endregion

        #region Public fields

        /// <summary>
        /// Gets the value of 1 terabyte in bytes.
        /// </summary>
        public static readonly double TB = Math.Pow(ONE_K, 4);

        /// <summary>
        /// Gets the value of 1 gigabyte in bytes.
        /// </summary>
        public static readonly double GB = TB / ONE_K;

        /// <summary>
        /// Gets the value of 1 megabyte in bytes.
        /// </summary>
        public static readonly double MB = GB / ONE_K;

        /// <summary>
        /// Gets the value of 1 kilobyte in bytes.
        /// </summary>
        public static readonly double KB = MB / ONE_K;
        #endregion

        #region Public methods

        /// <summary>
        /// Converts a byte size to a human-readable string representation using decimal units.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <returns>A formatted string representation using TB, GB, MB, KB, or B units with the specified precision.</returns>
        public static string ByteSizeToString(this long capacityBytes, int precision = 0) =>
            ByteSizeToString(
                capacityBytes,
                new Precision { KB = precision, MB = precision, GB = precision, TB = precision }
            );

        /// <summary>
        /// Converts a byte size to a human-readable string representation using decimal-to-advanced unit conversion and configurable per-unit precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="precision">The decimal precision configuration used for each output unit.</param>
        /// <returns>A formatted string representation using TB, GB, MB, KB, or B units with the specified precision.</returns>
        public static string ByteSizeToString(this ulong capacityBytes, Precision precision) =>
            ByteSizeToString(
                (long) capacityBytes,
                precision
            );

        /// <summary>
        /// Converts a byte size to a human-readable string representation using decimal-to-advanced unit conversion and configurable per-unit precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="precision">The decimal precision configuration used for each output unit.</param>
        /// <returns>A formatted string representation using TB, GB, MB, KB, or B units with the specified precision.</returns>
        public static string ByteSizeToString(this UInt128 capacityBytes, Precision precision) =>
            ByteSizeToString(
                capacityBytes > long.MaxValue ? long.MaxValue : (long) capacityBytes,
                precision
            );

        /// <summary>
        /// Rounds a byte value and returns its string representation with a unit label.
        /// </summary>
        /// <param name="capacityBytes">The byte value to convert.</param>
        /// <param name="divider">The unit divider used for conversion.</param>
        /// <param name="precision">The decimal precision used when rounding the converted value.</param>
        /// <param name="unit">The unit label appended to the converted value.</param>
        /// <returns>The rounded value followed by its unit label.</returns>
        private static string ConvertToString(long capacityBytes, double divider, int precision, string unit)
        {
            // Calculate the value with the divider
            var totalSizeB = Math.Round(capacityBytes / divider, precision, MidpointRounding.AwayFromZero);
            // AwayFromZero makes 2,500,000 bytes at MB precision 0 print "3 MB". The G format
            // drops trailing zeros, so 1.50 prints as "1.5", and the decimal separator follows the
            // current culture.
            return $"{totalSizeB:G} {unit}";
        }

        /// <summary>
        /// Converts a byte size to a human-readable string representation using decimal-to-advanced unit conversion and configurable per-unit precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="precision">The decimal precision configuration used for each output unit.</param>
        /// <returns>A formatted string representation using TB, GB, MB, KB, or B units with the specified precision.</returns>
        public static string ByteSizeToString(this long capacityBytes, Precision precision)
        {
            if (capacityBytes < 0)
            {
                // Negative sizes are shown as "0 B" rather than throwing.
                return "0 B";
            }

            string str;
            // Units are tried from the largest down, and rounding happens after the unit is
            // chosen. So 999,999 bytes at precision 0 prints "1000 KB", not "1 MB".
            if (capacityBytes >= TB)
            {
                str = ConvertToString(capacityBytes, TB, precision.TB, "TB");
            }
            else if (capacityBytes >= GB)
            {
                str = ConvertToString(capacityBytes, GB, precision.GB, "GB");
            }
            else if (capacityBytes >= MB)
            {
                str = ConvertToString(capacityBytes, MB, precision.MB, "MB");
            }
            else if (capacityBytes >= KB)
            {
                str = ConvertToString(capacityBytes, KB, precision.KB, "KB");
            }
            else
            {
                // Below 1000 bytes the raw integer is printed and precision is not used.
                str = $"{capacityBytes} B";
            }

            return str;
        }

        /// <summary>
        /// Converts a byte size to a human-readable string representation using binary-to-advanced unit conversion and configurable per-unit precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="precision">The decimal precision configuration for the converted unit.</param>
        /// <returns>A formatted string representation using TiB, GiB, MiB, KiB, or B.</returns>
        public static string ByteSizeToBinaryString(this long capacityBytes, Precision precision)
        {
            if (capacityBytes < 0)
            {
                return "0 B";
            }

            // Binary units, unlike ByteSizeToString. The Precision fields TB, GB, MB and KB are
            // reused for TiB, GiB, MiB and KiB.
            const long ONE_TiB = 1099511627776;
            const long ONE_GiB = 1073741824;
            const long ONE_MiB = 1048576;
            const long ONE_KiB = 1024;

            string str;
            // Cases are tested in order, so they must stay largest first. For example,
            // 1,610,612,736 bytes gives 1.5 GiB at precision 1.
            switch (capacityBytes)
            {
                case >= ONE_TiB:
                    str = ConvertToString(capacityBytes, ONE_TiB, precision.TB, "TiB");
                    break;
                case >= ONE_GiB:
                    str = ConvertToString(capacityBytes, ONE_GiB, precision.GB, "GiB");
                    break;
                case >= ONE_MiB:
                    str = ConvertToString(capacityBytes, ONE_MiB, precision.MB, "MiB");
                    break;
                case >= ONE_KiB:
                    str = ConvertToString(capacityBytes, ONE_KiB, precision.KB, "KiB");
                    break;
                default:
                    str = $"{capacityBytes} B";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Converts byte-suffixed strings such as "KB", "MB", "GB", and "TB" to an integer that represents a number in bytes.
        /// </summary>
        /// <param name="bytesString">The byte string to parse.</param>
        /// <returns>The parsed byte count as a long integer, or 0 if the input is null or empty.</returns>
        public static long GetByteSize(this string bytesString)
        {
            if (bytesString.IsEmpty())
            {
                // An empty string counts as zero bytes.
                return 0;
            }

            // Suffixes are matched on an upper-cased copy, so "5kb" works. The slicing uses the
            // original string. The "B" check must stay after the two-letter suffixes, because
            // "5KB" also ends with "B".
            var s = bytesString.ToUpperInvariant().AsSpan();
            if (s.EndsWith("KB"))
            {
                // Two-letter suffixes are decimal. The number is parsed in the current culture and
                // the product is truncated: "1.5KB" is 1,500 bytes, and "1.0001KB" is 1,000.
                return bytesString.ParseSize(1000, 2);
            }

            if (s.EndsWith("MB"))
            {
                return bytesString.ParseSize(1000 * 1000, 2);
            }

            if (s.EndsWith("GB"))
            {
                return bytesString.ParseSize(1000 * 1000 * 1000, 2);
            }

            if (s.EndsWith("TB"))
            {
                return bytesString.ParseSize(1000L * 1000 * 1000 * 1000, 2);
            }

            if (s.EndsWith("K"))
            {
                // Single-letter suffixes are binary: "1.5K" is 1,536 bytes, and "2M" is 2,097,152.
                return bytesString.ParseSize(1024, 1);
            }

            if (s.EndsWith("M"))
            {
                return bytesString.ParseSize(1024 * 1024, 1);
            }

            if (s.EndsWith("G"))
            {
                return bytesString.ParseSize(1024 * 1024 * 1024, 1);
            }

            if (s.EndsWith("T"))
            {
                return bytesString.ParseSize(1024L * 1024 * 1024 * 1024, 1);
            }

            if (s.EndsWith("B"))
            {
                // A plain "B" suffix needs a whole number. "1.5B" makes long.Parse throw
                // FormatException, which is not turned into ParseBytesException.
                return long.Parse(bytesString[..(bytesString.Length - 1)]);
            }

            // Only this suffix-less parse is wrapped in ParseBytesException. Failures in the
            // suffix branches surface as the parser's own exception.
            try
            {
                return long.Parse(bytesString);
            }
            catch
            {
                throw new ParseBytesException(bytesString);
            }
        }

        /// <summary>
        /// Returns the conventional suffix for a byte size using decimal unit thresholds.
        /// </summary>
        /// <param name="byteCount">The byte size to evaluate. Must be non-negative.</param>
        /// <returns>The byte suffix that matches the provided size.</returns>
        public static string GetByteSuffix(this long byteCount)
        {
            // Ensure the byte count is positive and valid
            if (byteCount < 0)
            {
                throw new ArgumentOutOfRangeException("byteCount", "Byte count cannot be negative.");
            }

            string suffix;
            // Same decimal thresholds as ByteSizeToString, but without rounding. 999,999 bytes
            // gives "KB" here, while ByteSizeToString at precision 0 prints "1000 KB".
            if (byteCount >= 1000000000000)
            {
                suffix = "TB";
            }
            else if (byteCount >= 1000000000)
            {
                suffix = "GB";
            }
            else if (byteCount >= 1000000)
            {
                suffix = "MB";
            }
            else if (byteCount >= 1000)
            {
                suffix = "KB";
            }
            else
            {
                suffix = "B";
            }

            return suffix;
        }

        /// <summary>
        /// Parses the numeric portion of a byte string and multiplies it by a unit multiplier.
        /// </summary>
        /// <param name="str">The byte string to parse.</param>
        /// <param name="multiplier">The multiplier to apply.</param>
        /// <param name="suffixLength">The length of the suffix to remove.</param>
        /// <returns>The parsed byte count as a long integer.</returns>
        private static long ParseSize(this string str, long multiplier, int suffixLength) =>
            (long) (double.Parse(str[..(str.Length - suffixLength)], CultureInfo.CurrentCulture) * multiplier);

        /// <summary>
        /// Converts a byte size to a human-readable string representation using advanced-to-1 unit conversion and configurable per-unit precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="sizeUnit">The target size unit.</param>
        /// <param name="precision">The decimal precision configuration for each output unit.</param>
        /// <returns>The converted value rounded according to the selected size unit.</returns>
        public static double BytesToSizeUnit(long capacityBytes, SizeUnit sizeUnit, Precision precision)
        {
            // Decimal units with Math.Round's default to-even midpoint rule, unlike
            // ConvertToString. 2,500,000 bytes in MB at precision 0 gives 2, not 3.
            var sizedBytes = sizeUnit switch
            {
                SizeUnit.TB => Math.Round(capacityBytes / TB, precision.TB),
                SizeUnit.GB => Math.Round(capacityBytes / GB, precision.GB),
                SizeUnit.MB => Math.Round(capacityBytes / MB, precision.MB),
                SizeUnit.KB => Math.Round(capacityBytes / KB, precision.KB),
                SizeUnit.B => Math.Round(capacityBytes / 1.0, 0),
                _ => throw new ArgumentOutOfRangeException(nameof(sizeUnit), sizeUnit, null)
            };
            return sizedBytes;
        }

        /// <summary>
        /// Converts a value expressed in a selected size unit back to bytes using 1- to advanced unit conversion.
        /// </summary>
        /// <param name="sizedBytes">The value expressed in the selected size unit.</param>
        /// <param name="sizeUnit">The source size unit.</param>
        /// <returns>The converted byte size.</returns>
        public static long SizeUnitToBytes(double sizedBytes, SizeUnit sizeUnit)
        {
            // The cast truncates toward zero: 1.9999 KB becomes 1,999 bytes. A round trip through
            // BytesToSizeUnit therefore need not return the original byte count.
            var bytes = sizeUnit switch
            {
                SizeUnit.TB => (long) (sizedBytes * TB),
                SizeUnit.GB => (long) (sizedBytes * GB),
                SizeUnit.MB => (long) (sizedBytes * MB),
                SizeUnit.KB => (long) (sizedBytes * KB),
                SizeUnit.B => (long) sizedBytes,
                _ => throw new ArgumentOutOfRangeException(nameof(sizeUnit), sizeUnit, null)
            };
            return bytes;
        }

        /// <summary>
        /// Formats a byte size for display in a selected unit with configurable precision.
        /// </summary>
        /// <param name="capacityBytes">The size in bytes to format.</param>
        /// <param name="sizeUnit">The target size unit.</param>
        /// <param name="precision">The decimal precision configuration for each output unit.</param>
        /// <returns>A string containing the converted value and the selected unit.</returns>
        public static string BytesToString(long capacityBytes, SizeUnit sizeUnit, Precision precision)
        {
            var sizeString = BytesToSizeUnit(capacityBytes, sizeUnit, precision);
            var sizeUnitString = GetSizeUnitString(sizeUnit);

            // G keeps the decimals the precision above left, as ConvertToString does, so 1.5 GB at
            // GB precision 1 prints as "1.5 GB".
            return $"{sizeString:G} {sizeUnitString}";
        }

        /// <summary>
        /// Returns the display string for a given size unit.
        /// </summary>
        /// <param name="sizeUnit">The size unit to convert to a string.</param>
        /// <returns>The string representation of the specified size unit (e.g., "TB", "GB").</returns>
        public static string GetSizeUnitString(SizeUnit sizeUnit)
        {
            return sizeUnit switch
            {
                SizeUnit.TB => "TB",
                SizeUnit.GB => "GB",
                SizeUnit.MB => "MB",
                SizeUnit.KB => "KB",
                SizeUnit.B => "B",
                _ => throw new ArgumentOutOfRangeException(nameof(sizeUnit), sizeUnit, null)
            };
        }

        #endregion
    }
}
