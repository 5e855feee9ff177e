using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views;

public partial class DrivePageView : ViewBase {
  private void OnHistoryRowTapped(object? sender, TappedEventArgs e) {
    // Changed to Tapped event to allow the Context menu to "raise"
  }

  private void OnHistoryRowMenuClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
    // Only a TextBlock sender is handled; any other sender, or a TextBlock without a ContextMenu,
    // leaves the event unhandled.
    if (sender is not TextBlock textBlock) return;

    ContextMenu? ctx = textBlock.ContextMenu;
    if (ctx == null) return;

    // This ensures the menu appears in the correct position and is interactive
    ctx.PlacementTarget = textBlock;
    ctx.Open(textBlock);
    // Marking the event handled stops it from bubbling further, so parent handlers such as the
    // row's own click handling do not also react to this press.
    e.Handled = true;
  }
}
