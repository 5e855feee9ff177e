using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.Common;
using SelmeZa.UI.ApplicationNavigation;

namespace SelmeZa.UI.Controls.Navigation;

/// <summary>
/// The side menu. Its link buttons open their views; the entry owning the shown view is checked.
/// </summary>
public class NavigationView : StackPanel
{
    private NavigationService? __NavigationService;

    public Avalonia.Controls.Controls MenuItems => Children;

    public IList<LinkButton> LinkButtons { get; private set; } = new List<LinkButton>();

    /// <summary>
    /// Hooks the buttons to navigation and opens the first entry's view.
    /// </summary>
    public void InitializeMenu()
    {
        __NavigationService = ApplicationServiceLocator.GetService<NavigationService>();
        LinkButtons = MenuItems.OfType<LinkButton>().ToList();

        foreach (var button in LinkButtons)
            button.Click += (sender, _) => OnNavButtonClick((LinkButton)sender!, null);

        __NavigationService.Navigated += (_, view) => UpdateChecked(view);

        if (LinkButtons.FirstOrDefault(it => it.Checkable) is { } first)
            OnNavButtonClick(first, null);
    }

    public void OnNavButtonClick(LinkButton button, object? arguments)
    {
        if (!button.Checkable || __NavigationService == null)
            return;

        if (!__NavigationService.Navigate(button.ViewType, arguments))
            UpdateChecked(__NavigationService.CurrentView);
    }

    public void FocusCurrentItem()
    {
        LinkButtons.FirstOrDefault(it => it.IsChecked)?.Focus(NavigationMethod.Tab);
    }

    private void UpdateChecked(ApplicationView view)
    {
        foreach (var button in LinkButtons)
            button.IsChecked = button.Owns(view);
    }
}
