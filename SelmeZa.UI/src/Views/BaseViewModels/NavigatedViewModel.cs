/*
 * View-model base that logs navigation to and from itself and disposes itself on leaving. Its
 * dispose pattern runs the body at most once.
 */
#region

using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using SelmeZa.Common;

#endregion

namespace SelmeZa.UI.Views.BaseViewModels;

public class NavigatedViewModel : ObservableObject, IDisposable
{
	protected readonly ILogger<NavigatedViewModel> __Logger =
		ApplicationServiceLocator.GetService<ILogger<NavigatedViewModel>>()!;

	private bool __Disposed;

	public virtual void OnNavigated(object? navigationModel = null)
	{
		__Logger.LogInformation("Navigated to " + GetType().Name);
	}

	public virtual void OnNavigatedFrom()
	{
		__Logger.LogInformation("Navigated from " + GetType().Name);
		// Leaving disposes the view model; subclasses release their resources by overriding
		// Dispose(bool).
		Dispose();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (__Disposed)
		{
			return;
		}

		__Disposed = true;
	}

	~NavigatedViewModel()
	{
		Dispose(false);
	}
}
