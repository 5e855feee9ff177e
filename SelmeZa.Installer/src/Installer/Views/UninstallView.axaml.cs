/*
 * Windows-only view that loads its markup and binds itself to a new uninstall view model.
 */
using Avalonia.Controls;
using System.Runtime.Versioning;

namespace SelmeZa.Installer.Views
{
    [SupportedOSPlatform("windows")]
    public partial class UninstallView : UserControl
    {
        public UninstallView()
        {
            InitializeComponent();
            DataContext = new UninstallViewModel();
        }
    }
}
