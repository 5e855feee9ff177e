/*
 * Builds the desktop app's service container for headless UI tests. The assembly attribute makes
 * this class the Avalonia test application, built through BuildAvaloniaApp. Each instance gets its
 * own temp folder and parses its arguments before registering. Each instance also sets the static
 * ApplicationServiceLocator to its own provider.
 */
using Avalonia;
using Avalonia.Headless;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.BL;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Startup;
using SelmeZa.Infrastructure;
using SelmeZa.UI.DependencyInjection;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(SelmeZa.Tests.UI.UiHost))]

namespace SelmeZa.Tests.UI;

/// <summary>
/// The desktop app's registrations (as App builds them) over a temp data folder, for tests run on
/// Avalonia's headless platform.
/// </summary>
public sealed class UiHost : IDisposable
{
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public UiHost(params string[] args)
    {
        Folder = Directory.CreateTempSubdirectory("selmeza-ui-").FullName;
        var arguments = new StartupArguments(new CommandLineArgumentParser());
        // Arguments such as "/EnableEmulators" are parsed here and registered below.
        arguments.ParseArguments(args);

        var services = new ServiceCollection()
            .AddLogging()
            .AddInfrastructure()
            .AddViews()
            .AddViewModels()
            .AddUIServices()
            .AddBL()
            .AddHelpers()
            .AddCommonServices()
            .AddWrappers()
            .AddMiddlewareServices()
            .AddCommonValidators()
            .AddUser()
            .AddSingleton<IClientResolver, SelmeZa.UI.Services.UIClientResolver>();
        // GetRequiredService returns the last registration, so this overrides any
        // IDirectoriesService added above.
        services.AddSingleton<IDirectoriesService>(new TempDirectories(Folder));
        // After AddCommonServices, whose own IStartupArguments would otherwise win.
        services.AddSingleton<IStartupArguments>(arguments);
        Services = services.BuildServiceProvider();
        // Code that looks services up statically sees the most recently constructed UiHost.
        ApplicationServiceLocator.Services = Services;
    }

    public string Folder { get; }
    public ServiceProvider Services { get; }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// Disposing the provider also disposes the disposable singletons it created.
    /// </summary>
    public void Dispose() => Services.Dispose();
}
