using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Startup;
using SelmeZa.Common.Validators;

namespace SelmeZa.Common
{
    /// <summary>
    /// Provides extension methods for registering common services to the DI container.
    /// </summary>
    public static class DependencyInjection
    {
        #region Public methods

        /// <summary>
        /// Registers common services to the service collection.
        /// </summary>
        /// <param name="services">The service collection to extend.</param>
        /// <returns>The same service collection so additional registrations can be chained.</returns>
        public static IServiceCollection AddCommonServices(this IServiceCollection services)
        {
            // One shared instance serves every consumer, so values set through ParseArguments on
            // it are seen by all consumers of IStartupArguments.
            services.AddSingleton<IStartupArguments, StartupArguments>();
            services.AddSingleton<ICommandLineArgumentParser, CommandLineArgumentParser>();
            services.AddSingleton<IConditionalLogger, ConditionalLogger>();
            services.AddSingleton<INetworkChecker, NetworkChecker>();
            return services;
        }

        /// <summary>
        /// Registers common validators to the service collection.
        /// </summary>
        /// <param name="services">The service collection to extend.</param>
        /// <returns>The same service collection so additional registrations can be chained.</returns>
        public static IServiceCollection AddCommonValidators(this IServiceCollection services)
        {
            // Transient because the constructor fetches localized messages. Each resolved
            // validator takes its text from the culture current when it is created.
            services.AddTransient<EmailValidator>();
            return services;
        }

        #endregion
    }
}
