/*
 * Extension method that lets DI setup code pair a view-model type with a view type by registering
 * a descriptor for later lookup.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.DependencyInjection
{
    public static class ViewLocatorHelpers
    {
        public static IServiceCollection AddView<TViewModel, TView>(this IServiceCollection services)
            where TViewModel : ViewModelBase
            where TView : Control, new()
        {
            // The descriptor is a single instance, but its factory builds a new TView on every
            // call, so views are not shared.
            services.AddSingleton(new ViewLocationDescriptor(typeof(TViewModel), () => new TView()));
            return services;
        }
    }
}
