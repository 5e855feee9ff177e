/*
 * Internal view model contract adding a settable SaveRange flag to INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace SelmeZa.UI.Interfaces;

internal interface IViewModelWithSaveRange : INotifyPropertyChanged
{
    bool SaveRange { get; set; }
}
