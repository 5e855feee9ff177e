/*
 * Creates views on demand from an injected map of view kinds to factory delegates, and runs the
 * delegate again on every ResolveView call. A kind missing from the map throws
 * KeyNotFoundException from the indexer. A delegate that returns null is logged as a warning and
 * then raised as an ApplicationException.
 */
using Microsoft.Extensions.Logging;

using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.ApplicationNavigation;

public class ApplicationViewFactory
{
    private readonly ILogger<ApplicationViewFactory>                __Logger;
    private readonly IReadOnlyDictionary<ApplicationView, Func<ViewBase>> __ViewsMap;

    public ApplicationViewFactory(ILogger<ApplicationViewFactory> logger, IReadOnlyDictionary<ApplicationView, Func<ViewBase>> viewsMap)
    {
        __Logger   = logger;
        __ViewsMap = viewsMap;
    }

    public ViewBase ResolveView(ApplicationView viewType)
    {
        ViewBase? viewBase = __ViewsMap[viewType]();

        if (viewBase == null)
        {
            __Logger.LogWarning($"Can't resolve view with type => {viewType}");
            throw new ApplicationException($"Can't resolve view with type {viewType}");
        }

        return viewBase;
    }
}
