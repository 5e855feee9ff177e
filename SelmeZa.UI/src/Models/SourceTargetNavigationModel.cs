/*
 * Navigation payload carrying both a source and a target data source, both required at creation.
 */
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.UI.Models;

public class SourceTargetNavigationModel : BaseNavigationModel
{
    public required DataSourceModel Source { get; init; }
    public required DataSourceModel Target { get; init; }
}
