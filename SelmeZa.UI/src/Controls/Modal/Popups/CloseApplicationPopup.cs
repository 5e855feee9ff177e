/*
 * A close-application confirmation popup that, on the primary action, runs a supplied halt
 * callback before resolving the popup as Yes. While halting, the __IsHalting flag blocks the
 * primary, secondary and close actions, and the action buttons and inner content are disabled. If
 * the halt is still running after one second, the content switches to an indeterminate loading
 * view. The inherited completion source ends with Yes, or with whatever exception the callback
 * throws.
 */
using Avalonia.Interactivity;
using SelmeZa.UI.Controls.Modal.BasePopups;
using SelmeZa.UI.Controls.Modal.PopupsInnerContent;

namespace SelmeZa.UI.Controls.Modal.Popups;

public class CloseApplicationPopup(
	string caption,
	string description,
	string primaryActionName,
	string secondaryActionName,
	string? haltingDescription,
	string? haltingToolTip,
	Func<Task>? haltTasks) :
	YesBoxModalPopup(caption, description, primaryActionName, secondaryActionName,
		new YesBoxPopupContent { DescriptionAlignment = Avalonia.Media.TextAlignment.Center },
		"YesBoxPopupTemplate")
{
	private readonly string? __HaltingDescription = haltingDescription;
	private readonly string? __HaltingToolTip = haltingToolTip;
	private readonly Func<Task>? __HaltTasks = haltTasks;

	private bool __IsHalting;

	protected override void PrimaryAction()
	{
		if (!CanApplyPrimaryAction || __IsHalting)
			return;

		// The task is discarded here because HaltTasksAndClose reports both success and failure
		// through the completion source itself.
		_ = HaltTasksAndClose();
	}

	protected override void SecondaryAction()
	{
		if (!__IsHalting)
			base.SecondaryAction();
	}

	protected override void CloseAction(object? sender, RoutedEventArgs e)
	{
		if (!__IsHalting)
			base.CloseAction(sender, e);
	}

	private async Task HaltTasksAndClose()
	{
		__IsHalting = true;
		CanApplyPrimaryAction = false;
		CanCancel = false;
		DisabledActionsToolTip = __HaltingToolTip;
		InnerContent!.IsEnabled = false;

		try
		{
			var haltTask = __HaltTasks!();
			var delayTask = Task.Delay(1000);
			// The loading view appears only when the delay wins the race, so a halt that finishes
			// within one second closes with the original content.
			if ((await Task.WhenAny(haltTask, delayTask)) == delayTask)
				SetInnerContent(new IndeterminateLoadingPopupContent { Description = __HaltingDescription! }, "IndeterminateLoadingPopupTemplate");

			await haltTask;
			__ShowModalPopupCompletionSource.SetResult(DialogResult.Yes);
		}
		catch (Exception ex)
		{
			__ShowModalPopupCompletionSource.SetException(ex);
		}
	}
}
