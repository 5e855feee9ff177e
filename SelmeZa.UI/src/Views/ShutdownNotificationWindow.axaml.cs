/*
 * Shows a countdown warning that shuts the machine down when the count reaches zero. Opening the
 * window starts a one-second dispatcher timer. Each tick lowers the counter and refreshes the
 * description; at zero the tick shuts down and closes the window. Any close tears the timer down.
 * The shutdown button shuts down at once. Shutdown uses the WinPE service when running in WinPE,
 * and native power management otherwise.
 */
using System;
using System.Threading;

using CommunityToolkit.Mvvm.Input;

using SelmeZa.Common.Interfaces;
using SelmeZa.UI.Helpers;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;
using SelmeZa.Infrastructure.Native;


namespace SelmeZa.UI.Views
{
  /// <summary>Modal window to notify the command executing machine (probably WinPE) will be shutting down.</summary>
  public partial class ShutdownNotificationWindow : Window
  {
    private readonly ILogger<ShutdownNotificationWindow> __Logger;
    private DispatcherTimer? __Timer;
    private int __SecondsRemaining = DEFAULT_SECONDS_REMAINING;
    public const int DEFAULT_SECONDS_REMAINING = 30;

    public ShutdownNotificationWindow()
    {
      this.InitializeComponent();

      __Logger = ApplicationServiceLocator.GetService<ILogger<ShutdownNotificationWindow>>();

      CaptionHeader.Text = Str.Get("ScheduledShutdown");
      CancelButton.Content = Str.Get("Cancel");
      // Falls back to a fixed label when the lookup returns null.
      ShutdownButton.Content = Str.Get("WinPE_Shutdown") ?? "Shutdown";

      DescriptionText.Text = GetDescription(DEFAULT_SECONDS_REMAINING);
    }

    public IRelayCommand CloseCommand => new RelayCommand(Close);
    protected override void OnOpened(EventArgs e)
    {
      base.OnOpened(e);

      // Restarts the full count each time the window opens, so a reopened window never continues
      // an earlier countdown.
      __SecondsRemaining = DEFAULT_SECONDS_REMAINING;
      __Timer = new DispatcherTimer()
      {
        Interval = TimeSpan.FromSeconds(1)
      };
      __Timer.Tick += TimerTick;
      __Timer.Start();
    }

    private void TimerTick(object? sender, EventArgs e)
    {
      --__SecondsRemaining;
      // Starting from 30, the thirtieth tick brings the counter to 0 and triggers shutdown.
      if (__SecondsRemaining <= 0)
      {
        ShutdownComputer();
        Close();
      }

      DescriptionText.Text = GetDescription(__SecondsRemaining);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
      // Only a left-button press starts a window drag; marking it handled stops further routing.
      if (!DesktopAppHelper.IsLeftClick(sender, e))
      {
        return;
      }

      BeginMoveDrag(e);
      e.Handled = true;
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void OnShutdownClick(object sender, RoutedEventArgs e)
    {
      ShutdownComputer();
    }

    protected override void OnClosed(EventArgs e)
    {
      CancelTimer();
      base.OnClosed(e);
    }

    /// <summary>Gets the warning description.</summary>
    /// <param name="secondsRemaining">The seconds remaining.</param>
    /// <returns>System.String.</returns>
    private static string GetDescription(int secondsRemaining) => Str.Get("ShutdownTimerMessage", secondsRemaining);

    /// <summary>If the timer is active, stops it and resets the countdown.</summary>
    private void CancelTimer()
    {
      // Swapping the field to null in one step means a second call finds null and does nothing.
      DispatcherTimer? timer = Interlocked.Exchange(ref __Timer, null);
      if (timer != null)
      {
        timer.Stop();
        timer.Tick -= TimerTick;
        __SecondsRemaining = DEFAULT_SECONDS_REMAINING;
      }
    }

    private void ShutdownComputer()
    {
      var winPEService = ApplicationServiceLocator.GetService<IWinPEService>();

      // Uses native power management when the service is not registered or the process is not in
      // WinPE.
      if (winPEService is not null && winPEService.IsRunningInWinPE())
      {
        winPEService.TryShutdown();
        return;
      }

      PowerManagement.TryShutdown(__Logger);
    }
  }
}
