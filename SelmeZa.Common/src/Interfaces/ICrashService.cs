/*
 * Declares asynchronous sending of a crash event for an exception.
 */
using System;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces
{
	public interface ICrashService
	{
        Task SendCrashEvent(Exception exception);
    }
}
