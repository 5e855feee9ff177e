/*
 * Connects the drive page's controls to its view model when the view initializes. It fills the
 * name and password fields, then subscribes handlers to the history bar, to dismount results, to
 * last-mounted-device property changes and to changes in the drive collection. History bar actions
 * call view model methods and then update the bar's name and focus. Exceptions from file import or
 * export, and from dismount results, go to the application exception handler. Property and
 * collection change handlers queue their work on the UI thread through the dispatcher instead of
 * touching controls directly.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Humanizer;
using SelmeZa.BL.Services.SecureDiskService;
using SelmeZa.UI.Behaviors;
using SelmeZa.UI.Logging.ExceptionHandling;
using SelmeZa.UI.Logging.Logger;
using SelmeZa.UI.Models;
using SelmeZa.UI.ViewModels;
using SelmeZa.UI.Views.Base;
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase
{
    #region Protected methods

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // A null, empty or whitespace-only friendly name falls back to the default text "selmeZa".
        if (string.IsNullOrWhiteSpace(ViewModel.FriendlyName))
        {
            FriendlyNameEntry.Text = "selmeZa";
        }
        else
        {
            FriendlyNameEntry.Text = ViewModel.FriendlyName;
        }

        // A whitespace-only password is treated like a missing one and the field is cleared.
        if (string.IsNullOrWhiteSpace(ViewModel.Password))
        {
            PasswordEntry.Password = string.Empty;
        }
        else
        {
            PasswordEntry.Password = ViewModel.Password;
        }

        #region Device history

        // The six history handlers are attached only when the bar exists.
        if (DeviceHistoryBar is not null)
        {
            DeviceHistoryBar.ApplyHistoryRequested += OnApplyHistory;
            DeviceHistoryBar.DeleteHistoryRequested += OnDeleteHistory;
            DeviceHistoryBar.SearchRequested += OnSearch;
            DeviceHistoryBar.SaveHistoryRequested += OnSaveHistory;
            DeviceHistoryBar.OpenFileRequested += OnOpenFile;
            DeviceHistoryBar.SaveFileRequested += OnSaveFile;
        }

        #endregion

        #region Mounted disk info

        ViewModel.MountedDiskInfo.DismountResultRequested +=
            MountedDiskInfoVM_DismountResultRequested;

        #endregion

        #region Last mounted device info
        ViewModel.LastMountedDevice.PropertyChanged += LastMountedDevice_PropertyChanged;
        #endregion

        #region Devices grid
        ViewModel.AvailableDrives.CollectionChanged += AvailableDrives_CollectionChanged;

        #endregion
    }

    #endregion

    #region Private methods

    #region General

    /// <summary>
    /// Does nothing for null. Focus comes first so that the selected text sits in the box that has
    /// keyboard focus.
    /// </summary>
    private void SelectAndFocusText(TextBox? textBox)
    {
        if (textBox is not null)
        {
            textBox.Focus();
            textBox.SelectAll();
        }
    }

    #endregion

    #region Device history

    private void OnSearch()
    {
        // The dialog lists history sorted by name, descending. A result of false or null leaves
        // the current settings unchanged.
        bool? dialogResult = SearchDeviceHistoryWindow.Show(
            Dispatcher.UIThread,
            ViewModel.DevicesHistory,
            sortMemberPath: nameof(DeviceHistoryVM.Name),
            sortDirection: ListSortDirection.Descending);

        if (dialogResult == true)
        {
            // The null-forgiving operator relies on a true result meaning an item was chosen.
            DeviceHistoryVM deviceHistoryItem = SearchDeviceHistoryWindow.SelectedItem!;

            ViewModel.ApplyHistory(deviceHistoryItem);
            DeviceHistoryBar.HistoryName = deviceHistoryItem.Name;
        }
    }

    private void OnApplyHistory()
    {
        ViewModel.ApplyHistory();
    }

    private void OnDeleteHistory()
    {
        // After a confirmed deletion, the name is cleared and the name box refocused so a new name
        // can be typed.
        bool dialogResult = ConfirmDeviceHistoryDeletionWindow.Show(Dispatcher.UIThread);

        if (dialogResult)
        {
            ViewModel.DeleteCurrentDeviceHistory();
            DeviceHistoryBar.HistoryName = string.Empty;
            SelectAndFocusText(DeviceHistoryBar.HistoryNameBox);
        }
    }

    private void OnHistoryNameBoxKeyDown(object? sender, KeyEventArgs e)
    {
        // The null-conditional chain treats a missing bar or command as unable to execute, so
        // Enter then does nothing.
        if (e.Key == Key.Enter &&
            DeviceHistoryBar?.SaveHistoryCommand?.CanExecute(null) == true)
        {
            DeviceHistoryBar.SaveHistoryCommand.Execute(null);
            SelectAndFocusText(DeviceHistoryBar.HistoryNameBox);
        }
    }

    /// <summary>
    /// Leaving the box also saves, but only selects the text and does not take focus back.
    /// </summary>
    private void OnHistoryNameBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        if (DeviceHistoryBar?.SaveHistoryCommand?.CanExecute(null) == true)
        {
            DeviceHistoryBar.SaveHistoryCommand.Execute(null);
            DeviceHistoryBar.HistoryNameBox?.SelectAll();
        }
    }

    private void OnSaveHistory(string? historyName)
    {
        // Only null is ignored here. An empty string is still passed on to be saved.
        if (historyName is not null)
        {
            ViewModel.SaveCurrentDeviceHistory(historyName);
            DeviceHistoryBar.HistoryName = historyName;
        }
    }

    #endregion

    #region Import and export

    private void OnOpenFile(string? filePath)
    {
        // Failures are reported through the handler rather than thrown back to the bar that raised
        // the event.
        try
        {
            ViewModel.OpenFile(filePath);
        }
        catch (Exception exception)
        {
            ApplicationExceptionHandler.Instance.Handle(exception);
        }
    }

    private void OnSaveFile(string? filePath)
    {
        try
        {
            ViewModel.SaveFile(filePath);
        }
        catch (Exception exception)
        {
            ApplicationExceptionHandler.Instance.Handle(exception);
        }
    }

    #endregion

    #region Mounted disk info

    private void MountedDiskInfoVM_DismountResultRequested(DismountResultModel model)
    {
        // An exception takes precedence over any message. With no exception and a blank message,
        // nothing is shown.
        if (model.Exception is not null)
        {
            ApplicationExceptionHandler.Instance.Handle(model.Exception);
        }
        else if (!string.IsNullOrWhiteSpace(model.Message))
        {
            JustSplitButtonColorful.IsFlyoutOpen = true;

            DismountResult.Text = model.Message;
            // Info severity is drawn with the warning brush, and every other severity with the
            // destructive brush.
            DismountResult.Foreground = model.Severity switch
            {
                DismountErrorSeverity.Info => Brushes.Warning,
                _ => Brushes.Destructive
            };
        }
    }

    #endregion

    #region Last mounted device info

    private void LastMountedDevice_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The returned task is discarded, so the graph update runs later on the UI thread and this
        // handler does not wait for it.
        _ = Dispatcher.UIThread.InvokeAsync(() =>
        {
            switch (e.PropertyName)
            {
                // A change to either speed adds both current values as one point. If both speeds
                // change, two points are added.
                case nameof(LastMountedDeviceVM.WriteSpeed):
                case nameof(LastMountedDeviceVM.ReadSpeed):
                    WriteReadSpeedGraph.AddValues(writeSpeed: ViewModel.LastMountedDevice.WriteSpeed,
                        readSpeed: ViewModel.LastMountedDevice.ReadSpeed);
                    break;
            }
        });
    }

    #endregion

    #region Devices grid

    private void AvailableDrives_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Every kind of change, whether add, remove or reset, triggers a full UpdatePanels call.
        _ = Dispatcher.UIThread.InvokeAsync(UpdatePanels);
    }

    #endregion

    #endregion
}
