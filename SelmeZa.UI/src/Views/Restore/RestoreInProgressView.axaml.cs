/*
 * Builds the view from its markup and, when first focus is requested, focuses PauseResumeButton.
 */
using SelmeZa.UI.Views.Base;

namespace SelmeZa.UI.Views.Restore;

public partial class RestoreInProgressView : ViewBase
{
	public RestoreInProgressView()
	{
		InitializeComponent();
	}

	public override void SetFirstFocus()
	{
		PauseResumeButton.Focus();
	}
}
