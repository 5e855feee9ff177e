/*
 * Resolves Spectre.Console types through a service provider, returning null for a null type, and
 * disposes that provider on Dispose when it is disposable.
 */
using Spectre.Console.Cli;

namespace SelmeZa.CLI.Infrastructure
{
    public sealed class TypeResolver : ITypeResolver, IDisposable
    {
        private readonly IServiceProvider __Provider;

        public TypeResolver(IServiceProvider provider)
        {
            __Provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public object? Resolve(Type? type) => type is null ? null : __Provider.GetService(type);
        public void Dispose()
        {
            (__Provider as IDisposable)?.Dispose();
        }
    }
}
