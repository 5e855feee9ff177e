using Microsoft.Extensions.DependencyInjection;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides access to the global application service provider.
    /// </summary>
    public static class ApplicationServiceLocator
    {
        #region Properties

        /// <summary>
        /// Gets or sets the application service provider.
        /// </summary>
        public static IServiceProvider? Services { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves a service of the registered type.
        /// </summary>
        /// <typeparam name="T">The service type to request.</typeparam>
        /// <returns>The service instance registered in the application provider.</returns>
        public static T GetService<T>() => Services!.GetRequiredService<T>();

        #endregion
    }
}
