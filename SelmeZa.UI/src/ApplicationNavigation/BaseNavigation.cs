/*
 * Generic navigator over an enum of screens: a subclass maps each value to a view, and the main
 * frame shows one view at a time. Navigate, NavigateBack and NavigateForward all go through Show,
 * which refuses while no frame is set or navigation is restricted. SetMainFrame must be called
 * before any navigation can succeed.
 */
using Avalonia.Controls;
using SelmeZa.UI.ApplicationNavigation.Interfaces;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.BaseViewModels;

namespace SelmeZa.UI.ApplicationNavigation;

/// <summary>
/// Shows one view at a time in the main frame and keeps back/forward history. The view model of
/// the view left behind gets OnNavigatedFrom, the new one OnNavigated with the arguments.
/// </summary>
public abstract class BaseNavigation<TView> where TView : struct, Enum
{
    private readonly INavigationRestrictionsService __NavigationRestrictionsService;
    /// <summary>
    /// Each entry keeps its arguments, so going back or forward hands the view model the same
    /// arguments it had the first time.
    /// </summary>
    private readonly Stack<(TView View, object? Arguments)> __BackStack = new();
    private readonly Stack<(TView View, object? Arguments)> __ForwardStack = new();
    private ContentControl? __MainFrame;
    /// <summary>
    /// Arguments of CurrentView, kept so they can be pushed with it onto either stack.
    /// </summary>
    private object? __CurrentArguments;

    public TView CurrentView { get; private set; }

    public event EventHandler<TView>? Navigated;

    protected BaseNavigation(INavigationRestrictionsService navigationRestrictionsService)
    {
        __NavigationRestrictionsService = navigationRestrictionsService;
    }

    protected abstract ViewBase ResolveView(TView view);

    public void SetMainFrame(ContentControl mainFrame)
    {
        __MainFrame = mainFrame;
    }

    public bool Navigate(TView view, object? arguments = null)
    {
        if (!Show(view, arguments))
            return false;

        // Cleared only after a successful Show: a new navigation drops the forward path, as in a
        // browser.
        __ForwardStack.Clear();
        return true;
    }

    public bool NavigateBack()
    {
        if (__BackStack.Count == 0 || __NavigationRestrictionsService.IsNavigationRestricted())
            return false;

        // Captured before Show, which overwrites CurrentView and the current arguments.
        var (fromView, fromArguments) = (CurrentView, __CurrentArguments);
        var (view, arguments) = __BackStack.Pop();
        // Passing remember false keeps Show from pushing the current view onto the back stack that
        // was just popped. The left view goes to the forward stack instead.
        if (!Show(view, arguments, remember: false))
            return false;

        __ForwardStack.Push((fromView, fromArguments));
        return true;
    }

    public bool NavigateForward()
    {
        if (__ForwardStack.Count == 0 || __NavigationRestrictionsService.IsNavigationRestricted())
            return false;

        var (view, arguments) = __ForwardStack.Pop();
        // Show with remember true pushes the current view onto the back stack, so Back returns
        // here. Unlike Navigate, the rest of the forward stack is kept.
        return Show(view, arguments);
    }

    public void SetFirstFocus()
    {
        (__MainFrame?.Content as ViewBase)?.SetFirstFocus();
    }

    private bool Show(TView view, object? arguments, bool remember = true)
    {
        if (__MainFrame == null || __NavigationRestrictionsService.IsNavigationRestricted())
            return false;

        // Resolved before the old view is torn down.
        ViewBase next = ResolveView(view);

        if (__MainFrame.Content is ViewBase current)
        {
            if (remember)
                __BackStack.Push((CurrentView, __CurrentArguments));

            (current.DataContext as NavigatedViewModel)?.OnNavigatedFrom();
            // The view model hears OnNavigatedFrom before its view is disposed.
            current.Dispose();
        }

        // CurrentView and the arguments are updated before OnNavigated and the Navigated event, so
        // handlers that read CurrentView see the new screen.
        __MainFrame.Content = next;
        CurrentView = view;
        __CurrentArguments = arguments;
        (next.DataContext as NavigatedViewModel)?.OnNavigated(arguments);
        Navigated?.Invoke(this, view);
        return true;
    }
}
