/*
 * Runs actions on the UI thread by awaitable invoke, invoke, or post.
 */
using System;
using System.Threading.Tasks;

namespace SelmeZa.Common.Interfaces;

public interface IUIThreadService
{
    Task InvokeInUIThreadAsync(Action action);
    void InvokeInUIThread(Action action);
    void PostInUIThread(Action action);
}
