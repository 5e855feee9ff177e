using Avalonia.Layout;
using Avalonia.Controls;
using SelmeZa.Common.Interfaces.DB;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Platform;
using Microsoft.Extensions.Logging;
using System;
using SelmeZa.Common;

namespace SelmeZa.UI.Services;

/// <summary>
/// Keeps track of the main window's last normal (not maximized or minimized) bounds and saves or
/// restores them through the application settings.
/// </summary>
public class WindowSizeService
{
    private readonly ILogger<WindowSizeService> __Logger;
    private Window __MainWindow;
    private readonly IApplicationSettingsRepository __AppSettingsRepository;
    private PixelPoint? __NormalPosition;
    private Size? __NormalSize;
    /// <summary>
    /// Number of pixels of the window that must stay on screen; it is divided by the scaling factor
    /// before use.
    /// </summary>
    private const int MIN_LESS_PIXELS = 50;

    public WindowSizeService(ILogger<WindowSizeService> logger, IApplicationSettingsRepository applicationSettingsRepository)
    {
        __Logger = logger;
        __AppSettingsRepository = applicationSettingsRepository;
    }

    /// <summary>
    /// Must be called before save or restore, which use the window without a null check.
    /// </summary>
    public void SetWindow(Window window)
    {
        __MainWindow = window ?? throw new ArgumentNullException(nameof(window));

        // Posted rather than run at once, so the window state and size have settled when the
        // bounds are read.
        __MainWindow.Opened += (_, _) => PostNormalBoundsUpdate();
        __MainWindow.Resized += (_, _) => PostNormalBoundsUpdate();
        __MainWindow.PositionChanged += (_, _) => PostNormalBoundsUpdate();
    }

    public void SaveWindowPositionAndDimensions()
    {
        Helper.SafeRun(() =>
        {
            var settings = __AppSettingsRepository.FindLastOrCreate();

            UpdateSettingsWithWindowDimensions(settings);
            __AppSettingsRepository.Update(settings);
            __Logger.LogInformation("Window position and dimensions saved.");
        });
    }

    public void RestoreWindowPositionAndDimensions()
    {
        Helper.SafeRun(() =>
        {
            var settings = __AppSettingsRepository.FindLastOrCreate();
            
            ApplySettingsToWindow(settings);
            __Logger.LogInformation("Window position and dimensions restored.");
        });
    }

    private void PostNormalBoundsUpdate()
    {
        Dispatcher.UIThread.Post(UpdateNormalBounds);
    }

    private void UpdateNormalBounds()
    {
        // Bounds are only recorded in the normal state, so the saved size is the one restored
        // after un-maximizing rather than the full screen size.
        if (__MainWindow.WindowState != WindowState.Normal)
            return;

        __NormalPosition = __MainWindow.Position;
        __NormalSize = new Size(__MainWindow.Width, __MainWindow.Height);
    }

    private void UpdateSettingsWithWindowDimensions(SelmeZa.Domain.Entities.DB.ApplicationSettingsEntity settings)
    {
        // Captures the current bounds in case no posted update has run yet.
        UpdateNormalBounds();

        settings.MainWindowMaximized = __MainWindow.WindowState == WindowState.Maximized;

        // When the window was never in the normal state the old values stay and the centered flag
        // is left unchanged.
        if (__NormalPosition is PixelPoint position && __NormalSize is Size size)
        {
            settings.MainWindowLeft = position.X;
            settings.MainWindowTop = position.Y;
            settings.MainWindowHeight = (int)size.Height;
            settings.MainWindowWidth = (int)size.Width;
            settings.IsMainWindowCentered = false;
        }
    }

    private void ApplySettingsToWindow(SelmeZa.Domain.Entities.DB.ApplicationSettingsEntity settings)
    {
        // Must run before the size is applied below, since it can replace the width, height and
        // centered flag.
        ResetSizeSavedFromMaximizedWindow(settings);
        __MainWindow.WindowState = settings.MainWindowMaximized ? WindowState.Maximized : WindowState.Normal;

        __MainWindow.WindowStartupLocation = settings.IsMainWindowCentered
            ? WindowStartupLocation.CenterScreen
            : WindowStartupLocation.Manual;

        if (!settings.IsMainWindowCentered)
            __MainWindow.Position = new(settings.MainWindowLeft, settings.MainWindowTop);

        // Runs after the position is set, because the checks below depend on it.
        AdjustWindowStateBasedOnScreenResolution(settings.MainWindowWidth, settings.MainWindowHeight);
    }

    /// <summary>
    /// Resets the window size to default when the window was saved in the maximized state,
    /// but now the screen resolution is smaller.
    /// </summary>
    /// <remarks>
    /// For example, if the user minimized the window from the taskbar while the window is maximized,
    /// then the screen resolution changed to smaller etc. When we save (including the width and height)
    /// and restore the window, it can be outside the screen boundaries since the width and height are bigger
    /// than the last screen resolution.
    /// </remarks>
    private void ResetSizeSavedFromMaximizedWindow(SelmeZa.Domain.Entities.DB.ApplicationSettingsEntity settings)
    {
        // Only the primary screen is checked, even when the window was saved on another screen.
        var primaryScreen = __MainWindow.Screens.Primary;

        if (primaryScreen is null || !settings.MainWindowMaximized) 
            return;

        var scaleFactor = primaryScreen.Scaling;

        // Calculate logical screen resolution
        var scaledScreenWidth = (int)(primaryScreen.WorkingArea.Width / scaleFactor);
        var scaledScreenHeight = (int)(primaryScreen.WorkingArea.Height / scaleFactor);

        // Example: a 1920x1040 working area at scaling 1.25 gives 1536x832, so a saved 1600x900 is
        // replaced with the defaults.
        if (settings.MainWindowWidth >= scaledScreenWidth && settings.MainWindowHeight >= scaledScreenHeight)
        {
            var defaultSettings = new SelmeZa.Domain.Entities.DB.ApplicationSettingsEntity();
            settings.MainWindowWidth = defaultSettings.MainWindowWidth;
            settings.MainWindowHeight = defaultSettings.MainWindowHeight;
            settings.IsMainWindowCentered = defaultSettings.IsMainWindowCentered;
        }
    }

    private void AdjustWindowStateBasedOnScreenResolution(int desiredWidth, int desiredHeight)
    {
        // Get the primary screen
        var primaryScreen = __MainWindow.Screens.Primary;
    
        if (primaryScreen is not null)
        {
            var scaleFactor = primaryScreen.Scaling;
            __Logger.LogInformation($"Scaling factor: {scaleFactor}");
    
            // Calculate logical screen resolution
            var scaledScreenWidth = primaryScreen.Bounds.Width / scaleFactor;
            var scaledScreenHeight = primaryScreen.Bounds.Height / scaleFactor;
    
            __Logger.LogInformation($"Screen width: {primaryScreen.Bounds.Width}");
            __Logger.LogInformation($"Screen height: {primaryScreen.Bounds.Height}");
            
            // If the desired width and height are bigger than the screen size, we make window to be maximized
            // since this means that the last time the window was saved it was maximized
            // If we won't do that, the window will be smaller than the screen which can be bothersome for the user
            if (desiredWidth > scaledScreenWidth || desiredHeight > scaledScreenHeight)
            {
                __MainWindow.Width = scaledScreenWidth;
                __MainWindow.Height = scaledScreenHeight;
                __MainWindow.WindowState = WindowState.Maximized;
                __Logger.LogInformation("Window size is adjusted based on screen resolution.");
            }
            else
            {
                __MainWindow.Width = desiredWidth;
                __MainWindow.Height = desiredHeight;
                __Logger.LogInformation($"Window size is set to desired values. Width => {desiredWidth}. Height => {desiredHeight}");
            }

            // Example: at scaling 2 at least 25 units of the window must stay visible on each
            // edge.
            var minWidthScaled = MIN_LESS_PIXELS / scaleFactor;
            // If the position + width exceeds the horizontal screen resolution, make the minimal position
            if (__MainWindow.Position.X / scaleFactor + minWidthScaled > scaledScreenWidth)
                __MainWindow.Position = new(0, __MainWindow.Position.Y); // Make it on the left
            // If the position + height exceeds the vertical screen resolution, make the minimal position
            if (__MainWindow.Position.Y / scaleFactor + minWidthScaled > scaledScreenHeight)
                __MainWindow.Position = new(__MainWindow.Position.X, 0); // Make it close to the top

            // If we won't handle situations with negative values, the window will be completely out of the screen

            // if the x is negative, apply just a minimal position
            if (__MainWindow.Position.X / scaleFactor + __MainWindow.Width < minWidthScaled)
                __MainWindow.Position = new(0, __MainWindow.Position.Y);
            // if the y is negative, apply just a minimal position
            if (__MainWindow.Position.Y / scaleFactor + __MainWindow.Height < minWidthScaled)
                __MainWindow.Position = new(__MainWindow.Position.X, 0);
        }
        else
        {
            __Logger.LogWarning("Primary screen is not found.");
        }
    }
}
