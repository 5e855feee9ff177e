using System.Buffers;

namespace SelmeZa.Common
{
    /// <summary>
    /// Specifies precision and rounding rules for different size measurement units.
    /// </summary>
    public record Precision
    {
        #region Public fields

        /// <summary>
        /// The decimal precision used when formatting kilobyte-sized values.
        /// </summary>
        public int KB;

        /// <summary>
        /// The decimal precision used when formatting megabyte-sized values.
        /// </summary>
        public int MB;

        /// <summary>
        /// The decimal precision used when formatting gigabyte-sized values.
        /// </summary>
        public int GB;

        /// <summary>
        /// The decimal precision used when formatting terabyte-sized values.
        /// </summary>
        public int TB;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the standard precision profile with zero decimals for smaller units and two decimals for terabytes.
        /// </summary>
        public static Precision Default => new() {KB = 0, MB = 0, GB = 1, TB = 2};

        /// <summary>
        /// Gets the precision profile used for statistics, with one decimal place for terabytes.
        /// </summary>
        public static Precision Stats => new() {KB = 0, MB = 0, GB = 1, TB = 1};

        /// <summary>
        /// Gets the rounded precision profile with one decimal place for terabytes and whole numbers below that.
        /// </summary>
        public static Precision Rounded => new() {KB = 0, MB = 0, GB = 0, TB = 1};
        #endregion
    }
}
