using System.Globalization;
using System.Text;
using Serilog;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides helper methods for hexadecimal conversion, collection handling, and guarded execution.
    /// </summary>
    public static class Helper
    {
        #region Public methods

        /// <summary>
        /// Converts a span of bytes to a hexadecimal string representation.
        /// </summary>
        /// <param name="bytes">The bytes to convert.</param>
        /// <returns>A hexadecimal string representation of the bytes.</returns>
        public static string DumpHex(Span<byte> bytes)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two uppercase hex digits plus a space, including after the
                // last byte: {0x0A, 0xFF} gives "0A FF ".
                builder.AppendFormat("{0:X2} ", bytes[i]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts a value to its UTF-8 byte representation.
        /// </summary>
        /// <typeparam name="T">The type of the value to convert.</typeparam>
        /// <param name="value">The value to convert. Null values are converted using an empty string.</param>
        /// <returns>A byte array containing the UTF-8 representation of the value's string form.</returns>
        public static byte[] NumberToByteArray<T>(T value) => Encoding.UTF8.GetBytes(value?.ToString() ?? string.Empty);

        /// <summary>
        /// Converts a hexadecimal string to a byte array.
        /// </summary>
        /// <param name="hexText">The hexadecimal string to convert.</param>
        /// <param name="isOddPatternAvailable">
        /// If <c>true</c>, process odd-length strings by duplicating the pattern. If <c>false</c>, throw an error on odd-length strings.
        /// </param>
        /// <returns>A byte array containing the converted hexadecimal data.</returns>
        public static ReadOnlySpan<byte> ConvertHexStringToByteArray(string? hexText, bool isOddPatternAvailable = false)
        {
            // Null and empty input return an empty span. Whitespace-only input gets past this
            // check, becomes empty once spaces are removed, and also yields no bytes.
            if (hexText == null || hexText == "")
            {
                return ReadOnlySpan<byte>.Empty;
            }

            var stringBuilder = new StringBuilder(hexText);
            // Spaces are removed before the length check, so "0A FF" counts as four digits.
            stringBuilder.Replace(" ", "");

            // Process odd-length strings if pattern availability is enabled.
            if (stringBuilder.Length % 2 == 1)
            {
                if (isOddPatternAvailable)
                {
                    // Odd-length input is doubled by appending it to itself: "ABC" becomes
                    // "ABCABC", giving bytes AB CA BC.
                    stringBuilder.Append(stringBuilder.ToString());
                }
                else
                {
                    throw new ArgumentException(@"hexText must be odd number");
                }
            }

            Span<byte> result = new byte[stringBuilder.Length / 2];
            for (var i = 0; i < stringBuilder.Length; i += 2)
            {
                // Each character pair is parsed as one byte. A pair that is not valid hex makes
                // byte.Parse throw FormatException.
                result[i / 2] = byte.Parse(stringBuilder.ToString(i, 2), NumberStyles.HexNumber);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Constrains a value within specified minimum and maximum bounds.
        /// </summary>
        /// <param name="newVal">The value to constrain.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The constrained value.</returns>
        public static ulong GetMinMax(ulong newVal, ulong min, ulong max) => Math.Max(min, Math.Min(max, newVal));

        /// <summary>
        /// Constrains a value within specified minimum and maximum bounds.
        /// </summary>
        /// <param name="newVal">The value to constrain.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The constrained value.</returns>
        public static double GetMinMax(double newVal, double min, double max) => Math.Max(min, Math.Min(max, newVal));

        /// <summary>
        /// Constrains a value within specified minimum and maximum bounds.
        /// </summary>
        /// <param name="newVal">The value to constrain.</param>
        /// <param name="min">The minimum allowed value.</param>
        /// <param name="max">The maximum allowed value.</param>
        /// <returns>The constrained value.</returns>
        public static int GetMinMax(int newVal, int min, int max) => Math.Max(min, Math.Min(max, newVal));

        /// <summary>
        /// Executes a delegate at runtime and suppresses any exception that occurs.
        /// </summary>
        /// <param name="action">The delegate to execute.</param>
        public static void SafeRun(Action action)
        {
            try
            {
                // Execute the supplied runtime delegate.
                action.Invoke();
            }
            catch (Exception exception)
            {
                // Every exception is logged as a warning through the static Serilog Log and then
                // swallowed, so the caller never learns the action failed.
                Log.Warning(exception, "An unexpected error occurred while executing action");
            }
        }

        /// <summary>
        /// Checks whether a string contains only hexadecimal digits.
        /// </summary>
        /// <param name="text">The string to check.</param>
        /// <returns><c>true</c> if the string is non-empty and contains only hexadecimal digits; otherwise, <c>false</c>.</returns>
        public static bool IsHex(this string text) => text.Length > 0 && text.All(char.IsAsciiHexDigit);

        /// <summary>
        /// Disposes each element in the supplied collection and clears the collection.
        /// </summary>
        /// <param name="disposables">The collection of disposable instances to process.</param>
        public static void DisposeAll(this IList<IDisposable> disposables)
        {
            foreach (var disposable in disposables)
            {
                // If a Dispose call throws, the loop stops there: later items are not disposed and
                // the list is not cleared.
                disposable.Dispose();
            }

            disposables.Clear();
        }

        #endregion
    }
}
