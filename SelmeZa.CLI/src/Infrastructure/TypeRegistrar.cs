/*
 * Adapts a Microsoft dependency-injection service collection to Spectre.Console's registrar
 * contract, adding every registration as a singleton. Build turns the collection into a provider,
 * wraps it in a TypeResolver, passes that resolver to the optional callback and returns it. The
 * provider is also kept in ServiceProvider, so that property is only usable after Build has run.
 */
using Microsoft.Extensions.DependencyInjection;
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Infrastructure
{
    public sealed class TypeRegistrar : ITypeRegistrar
    {
        private readonly IServiceCollection __Builder;
        private readonly Action<ITypeResolver>? __OnBuildFinished;
        public ServiceProvider ServiceProvider { get; private set; } = null!;

        public TypeRegistrar(IServiceCollection builder, Action<ITypeResolver>? onBuildFinished = null)
        {
            __Builder = builder;
            __OnBuildFinished = onBuildFinished;
        }

        public ITypeResolver Build()
        {
            ServiceProvider = __Builder.BuildServiceProvider();
            TypeResolver resolver = new TypeResolver(ServiceProvider);
            __OnBuildFinished?.Invoke(resolver);
            return resolver;
        }

        public void Register(Type service, Type implementation)
        {
            __Builder.AddSingleton(service, implementation);
        }

        public void RegisterInstance(Type service, object implementation)
        {
            __Builder.AddSingleton(service, implementation);
        }

        public void RegisterLazy(Type service, Func<object> func)
        {
            if (func is null) throw new ArgumentNullException(nameof(func));
            // The provider argument is ignored. The func is not called at registration but when
            // the service is first resolved, and its result is then reused as the singleton.
            __Builder.AddSingleton(service, provider => func());
        }
    }
}
