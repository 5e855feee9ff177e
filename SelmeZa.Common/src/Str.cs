using System.Globalization;
using System.Resources;
using SelmeZa.Common.Exceptions;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides access to localized string resources and resource formatting helpers.
    /// </summary>
    public static class Str
    {
        #region Private fields

        /// <summary>
        /// The resource manager for the string constants.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new("SelmeZa.Common.Properties.StringConstants",
            typeof(Str).Assembly);

        #endregion

        #region Public methods

        /// <summary>
        /// Gets a localized string by its resource key.
        /// </summary>
        /// <param name="resName">The resource key.</param>
        /// <returns>The localized string for the supplied key.</returns>
        /// <exception cref="ResourceNotFoundException">
        /// Thrown when the resource key does not exist.
        /// </exception>
        public static string Get(string resName)
        {
            // The lookup uses CurrentCulture, not CurrentUICulture, so the resource language
            // follows the formatting culture.
            var res = ResourceManager.GetString(resName, CultureInfo.CurrentCulture);
            if (res == null)
            {
                // A missing key throws rather than returning the key or empty text.
                throw new ResourceNotFoundException(resName);
            }

            return res;
        }

        /// <summary>
        /// Gets a localized string and applies string formatting with the supplied arguments.
        /// </summary>
        /// <param name="resName">The resource key.</param>
        /// <param name="args">Optional formatting arguments.</param>
        /// <returns>The localized string, formatted with the supplied arguments when provided.</returns>
        /// <exception cref="ResourceNotFoundException">
        /// Thrown when the resource key does not exist.
        /// </exception>
        public static string Get(string resName, params object[] args)
        {
            var res = Get(resName);

            // A null or empty args array returns the text as is, so its braces need no escaping.
            // With arguments, literal braces must be doubled or string.Format throws.
            if (args is {Length: > 0})
            {
                return string.Format(res, args);
            }

            return res;
        }
        #endregion
    }
}
