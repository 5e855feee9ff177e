/*
 * Code-behind of the statistics card; the constructor loads its markup.
 */
namespace SelmeZa.UI.Controls.Widgets;

public partial class StatisticsCard
{
    public StatisticsCard()
    {
        InitializeComponent();
    }
}
