/*
 * Copies the range choice from an option popup into the recent process settings, storing -1 for
 * both ends when no range is kept. It later turns those settings into an inclusive byte range
 * clamped to a device's size.
 */
#region

using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.UI.Controls.Modal.ViewModels;

#endregion

namespace SelmeZa.UI.Views.Base;

internal class ProcessViewModelHelper
{
	public void FillProcessSettingsRange(RecentProcessSettings processSettings, BaseOptionPopupViewModel options)
	{
		processSettings.SaveRange = options.SaveRange;
		if (options.SaveRange)
		{
			processSettings.RangeStart = options.BytesStart;
			processSettings.RangeEnd = options.BytesEnd;
		}
		else
		{
			processSettings.RangeStart = -1;
			processSettings.RangeEnd = -1;
		}
	}

	public (long Start, long End) GetProcessRange(RecentProcessSettings processSettings, long deviceSize)
	{
		long start = 0;
		long end = deviceSize - 1;

		if (processSettings.SaveRange)
		{
			start = processSettings.RangeStart;
			end = processSettings.RangeEnd;
			if (end >= deviceSize)
			{
				end = deviceSize - 1;
			}

			// A start past the clamped end resets to 0. For example, a start of 900 on a 500-byte
			// device (end 499) gives the range 0..499.
			if (start > end)
			{
				start = 0;
			}
		}

		return (start, end);
	}
}
