using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.Common.Properties;
using SelmeZa.UI.Views.Base;
using SelmeZa.UI.Views.DriveHistory;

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

  // A snapshot's name field: Enter or leaving it saves the name, Escape drops the edit.
  private void OnHistoryNameKeyDown(object? sender, KeyEventArgs e) {
    if (e.Source is not TextBox { DataContext: HistorySnapshotRowViewModel row }) return;
    if (e.Key == Key.Enter) row.CommitRename();
    else if (e.Key == Key.Escape) row.CancelRename();
  }

  private void OnHistoryNameLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
    if (e.Source is TextBox { DataContext: HistorySnapshotRowViewModel row }) row.CommitRename();
  }
}
