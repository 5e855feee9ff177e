/*
 * Base for the view models. It supplies change notification, the shared navigation service and
 * file logging. Property setters call SetField, which stores a new value and raises
 * PropertyChanged only when the value differs.
 */
using SelmeZa.Installer.Helpers;
using SelmeZa.Installer.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelmeZa.Installer.ViewModels;

public class ViewModelBase : INotifyPropertyChanged
{
    protected NavigationService NavigationService => ServicesProvider.NavigationService.Value;

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false and raises nothing when the values are equal under the type's default
    /// comparer. The compiler fills in the calling property's name.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;

        OnPropertyChanged(propertyName);

        return true;
    }

    protected void Log(string message)
    {
        FileLogger.Log(message);
    }
}
