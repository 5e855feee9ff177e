/*
 * A view model for a feedback modal that saves application logs as a zip archive.
 * ArchiveLogsCommand only raises ArchiveLogsRequested, and the handler decides what follows.
 * PickArchivePath proposes a save location through a file picker. SaveLogs then writes the archive
 * and reports success or failure through the dialog service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.UI.Controls.FilePicker;
using SelmeZa.UI.Services;
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public partial class WinPEFeedbackViewModel(IApplicationLogsService applicationLogsService, IDialogService dialogService, IWinPEService winPEService)
	: ObservableObject
{
	private readonly IApplicationLogsService __ApplicationLogsService = applicationLogsService;
	private readonly IWinPEService __WinPEService = winPEService;
	private readonly IDialogService __DialogService = dialogService;

	public event EventHandler? ArchiveLogsRequested;

	public string ContactsAddress => "drivesuite.example/contacts";

	[RelayCommand]
	private void ArchiveLogs() => ArchiveLogsRequested?.Invoke(this, EventArgs.Empty);

	public async Task<string?> PickArchivePath()
	{
		// The drive lookup runs on the thread pool. If it returns null, the empty fallback leaves
		// the bare file name as the initial path.
		var initialPath = Path.Combine(await Task.Run(() => __WinPEService.GetExternalDrivePathForWinPE()) ?? "", "SelmeZa_Logs.zip");

		var (result, selected) = await FilePickerHelper.ShowSaveFilePickerAsync(
			null,
			new SaveFilePickerOptions
			{
				InitialFilePath = initialPath,
				Extension = ".zip",
				Title = Str.Get("Archive_Logs"),
				BlockedDrive = new BlockedDrive("X:\\", Str.Get("FilePicker_SelectExternalDrive"))
			}
		);

		// A cancelled picker, or a selection without text, gives null.
		return result && selected.HasText() ? selected : null;
	}

	public async Task<bool> SaveLogs(string archivePath)
	{
		// A null result from ArchiveLogs counts as failure. Any other value is the location the
		// logs went to, which the confirmation shows instead of the requested path.
		var savedTo = await Task.Run(() => __ApplicationLogsService.ArchiveLogs(archivePath));
		if (savedTo is null)
		{
			await __DialogService.ShowError(Str.Get("Feedback_ArchiveLogsSaveError", archivePath));
			return false;
		}
		await __DialogService.ShowConfirmation(Str.Get("WinPE_Feedback_LogsSavedTitle"), Str.Get("WinPE_Feedback_LogsSaved", savedTo), Str.Get("Close"), null);
		return true;
	}
}
