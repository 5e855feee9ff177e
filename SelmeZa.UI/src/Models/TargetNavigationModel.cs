/*
 * Navigation payload carrying a single target data source, required at creation.
 */
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.UI.Models;

public class TargetNavigationModel : BaseNavigationModel
{
    public required DataSourceModel Target { get; init; }
}
