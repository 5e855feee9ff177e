using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.UI.Controls.Navigation;
using SelmeZa.UI.Services;
using SelmeZa.UI.ApplicationNavigation;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Views;

public partial class MainWindow : Window
{
    private bool __IsClosing;
    private readonly WindowSizeService __WindowSizeService;
    private readonly NavigationService __NavigationService;
    private readonly WindowStateService __WindowStateService;
    private readonly IStartupArguments __StartupArguments;
    private readonly WinPEResourceService __WinPEResourceService;
    
    public MainWindow()
    {
        InitializeComponent();
        __WindowStateService = ApplicationServiceLocator.Services.GetRequiredService<WindowStateService>();
        __WindowSizeService = ApplicationServiceLocator.Services.GetRequiredService<WindowSizeService>();
        __StartupArguments = ApplicationServiceLocator.Services.GetRequiredService<IStartupArguments>();
        __WinPEResourceService = ApplicationServiceLocator.Services.GetRequiredService<WinPEResourceService>();

        SetChromeWindowProperties();
        // Compact limits are set before the window is handed to the size service and before the
        // saved position is restored.
        ApplyCompactModeIfNeeded();

        __WindowSizeService.SetWindow(window: this);

        var modalService = ApplicationServiceLocator.Services.GetRequiredService<IDialogService>();
        modalService.Initialize(ModalPopupPanel);
        
        __NavigationService = ApplicationServiceLocator.Services.GetRequiredService<NavigationService>();
        __NavigationService.SetMainFrame(MainFrame);
        
        NavView.InitializeMenu();
        __WindowSizeService.RestoreWindowPositionAndDimensions();
        // DataContext comes from the XAML binding that InitializeComponent applies; any other type
        // skips InitialLoad.
        if (DataContext is MainWindowsViewModel viewModel)
        {
            viewModel.InitialLoad();
        }
    }

    /// <summary>
    /// In compact mode, enforce a minimum of 960x600 and cap the
    /// window dimensions at 1024x768 so larger sizes do not overflow the viewport.
    /// </summary>
    private void ApplyCompactModeIfNeeded()
    {
        // Numbers: the XAML defaults of 1440x950 become 1024x768, and the XAML minimum of 1240x700
        // drops to 960x600.
        if (!__WinPEResourceService.IsCompactMode) return;

        MinWidth = 960;
        MinHeight = 600;

        Width = Math.Min(Width, 1024);
        Height = Math.Min(Height, 768);
    }
    
    /// <summary>
    /// Handles the KeyDown event of the window to support Alt+Left and Alt+Right
    /// for backward and forward navigation.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Provides data for the event.</param>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Exact modifier match, so Alt+Shift+Left does not navigate.
        if (e.Key == Key.Left && e.KeyModifiers == KeyModifiers.Alt)
        {
            __NavigationService.NavigateBack();
        }
        else if (e.Key == Key.Right && e.KeyModifiers == KeyModifiers.Alt)
        {
            __NavigationService.NavigateForward();
        }
    }
    
    private void Window_OnClosing(object sender, WindowClosingEventArgs e)
    {
        // After an approved WinPE close sets the flag, a repeated Closing returns here, so it is
        // not cancelled a second time.
        if (__IsClosing) return;

        // Runs before the WinPE check, so the position is saved even when this close is then
        // cancelled.
        __WindowSizeService.SaveWindowPositionAndDimensions();

        // On every close attempt in WinPE, the close is cancelled at once and the real decision
        // runs on a worker thread, because this handler cannot wait for the async prompt.
        if (__StartupArguments.IsWinPE) // Only during WinPE, the app overrides default closing behavior 
        {
            e.Cancel = true;

            _ = Task.Run(async () =>
            {
                try
                {
                    await __WindowStateService.CloseWindow(
                        () =>
                        {
                            __IsClosing = true;
                        });
                }
                catch
                {
                    // Clearing the flag on failure means the next close attempt goes through the
                    // WinPE path again.
                    __IsClosing = false;
                }
            });
        }
    }
    
    private void MainWindow_OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Focus is set on Loaded because the button must be in the visual tree to take it.
        DashboardButton.Focus();
    }
    
    /// <summary>
    /// Handles the key down event for navigation items. If the key pressed is Tab or Arrow Right,
    /// the event is handled and the first focus is set.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The key event arguments.</param>
    private void NavItem_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.IsTabOrRight()) 
        {
            e.Handled = true;
            __NavigationService.SetFirstFocus();
        }
        else if (e.Key == Key.Down || (e.Key == Key.Up && e.KeyModifiers == KeyModifiers.None))
        {
            if (sender is not LinkButton btn) return;
            e.Handled = true;
            NavigateAndFocusNextButton(e, btn);
        }
    }

    /// <summary>
    /// Navigates to the next or previous button based on the key pressed
    /// and focuses on it. This method checks if the adjacent index in the list of link buttons
    /// is valid and within bounds. If valid, the focus is set to the next or previous button.
    /// </summary>
    /// <param name="e">Used to determine which navigation direction (up or down) to go.</param>
    /// <param name="btn">The current button from which to calculate the adjacent position.</param>
    private void NavigateAndFocusNextButton(KeyEventArgs e, LinkButton btn)
    {
        int currentIndex = NavView
                .LinkButtons
                .IndexOf(btn);

        // IndexOf gives -1 for a button not in the list. Down then moves to index 0 and Up gives
        // -2, which is rejected.
        int adjacentIndex = e.Key == Key.Down ? currentIndex + 1 : currentIndex - 1;

        // There is no wrap-around: at the first or last item the key only ends up handled.
        if(adjacentIndex < 0 || adjacentIndex >= NavView.LinkButtons.Count) return;
        LinkButton nextBtn = NavView
            .LinkButtons[adjacentIndex];
        nextBtn.Focus(NavigationMethod.Tab);
        // Moving with arrows also opens that page, not just focuses it.
        NavView
            .OnNavButtonClick(nextBtn, null);
    }
    /// <summary>
    /// Handles the Key Down event for the main frame. If the shift+tab or left key combination is pressed,
    /// If the current element is a special element like filepicker or deviceBox or if it's from a progress view, the event is marked as handled
    /// and the focus is moved to the current navigation item.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The KeyEventArgs object containing information about the key event.</param>
    private void MainFrame_OnKeyDown(object? sender, KeyEventArgs e)
    {
        var focusedElement = FocusManager?.GetFocusedElement();
        
        // Special elements including deviceBox & FilePicker when visible(from the views Erase, Backup, Restore, Clone)
        bool isSpecialElement = focusedElement is Controls.DeviceBox.DeviceBox or Controls.FilePicker.FilePicker && 
                                __NavigationService.CurrentView is ApplicationView.Erase
                                or ApplicationView.Backup 
                                or ApplicationView.Restore
                                or ApplicationView.Clone;
        
        if (e.IsShiftTabOrLeft())
        {
            if (isSpecialElement || __NavigationService.IsProgressView)
            {
                e.Handled = true;
                NavView.FocusCurrentItem();
            }
        }
    }
    
    /// <summary>
    /// Handles pointer pressed events, specifically to support mouse back and forward button navigation.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The pointer pressed event arguments.</param>
    private void MainWindow_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var pointerProperties = e.GetCurrentPoint(this).Properties;

        if (pointerProperties.PointerUpdateKind == PointerUpdateKind.XButton1Pressed)
        {
            __NavigationService.NavigateBack();
        }

        if (pointerProperties.PointerUpdateKind == PointerUpdateKind.XButton2Pressed)
        {
            __NavigationService.NavigateForward();
        }
    }

    private void SetChromeWindowProperties()
    {
        if (__StartupArguments.IsWinPE)
        {
            Classes.Add("system-title-bar");
        }
        else
        {
            SystemDecorations = SystemDecorations.BorderOnly;
            // -1 keeps the platform's default title bar height while content extends under the
            // decorations for the custom title bar.
            ExtendClientAreaTitleBarHeightHint = -1;
            ExtendClientAreaToDecorationsHint = true;
        }
    }
}
