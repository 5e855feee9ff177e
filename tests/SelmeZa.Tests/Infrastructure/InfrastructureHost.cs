using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Startup;
using SelmeZa.Domain.Entities;
using SelmeZa.Infrastructure;

// Emulated drives are locked by named mutexes across the process, so tests that run jobs on them
// must not run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeZa.Tests.Infrastructure;

/// <summary>
/// The program's own registrations (AddInfrastructure, AddBL and the rest the hosts add) over a
/// temp folder: the data folder service refuses non-Windows, so that one service is swapped for a
/// temp-folder one. The client kind, which each host supplies, is Test.
/// </summary>
internal sealed class InfrastructureHost : IDisposable
{
    public InfrastructureHost(string folder = null, params string[] startupArguments)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("selmeza-infra-").FullName;
        var arguments = new StartupArguments(new CommandLineArgumentParser());
        arguments.ParseArguments(startupArguments);

        var services = new ServiceCollection()
            .AddLogging()
            .AddCommonServices()
            .AddInfrastructure()
            .AddBL()
            .AddTelemetryBL()
            .AddUser()
            .AddMiddlewareServices();
        services.AddSingleton<IStartupArguments>(arguments);
        services.AddSingleton<IClientResolver, TestClientResolver>();
        services.AddSingleton<IDirectoriesService>(new TempDirectories(Folder));
        Services = services.BuildServiceProvider();
    }

    public string Folder { get; }
    public ServiceProvider Services { get; }

    public T Get<T>() => Services.GetRequiredService<T>();

    public string PathOf(string name) => Path.Combine(Folder, name);

    public void Dispose() => Services.Dispose();
}
