/*
 * Holds banner text in an observable Text property generated from _text.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelmeZa.UI.Controls.Banners;

public partial class ProcessCompletedBannerViewModel : ObservableObject
{
    [ObservableProperty]
    private string _text;
}
