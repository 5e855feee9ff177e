/*
 * Lets a plain delegate subscribe to an observable by wrapping it in Avalonia's AnonymousObserver.
 */
using Avalonia.Reactive;

namespace SelmeZa.UI.Utils;

public static class ObservableExtensions
{
    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        => source.Subscribe(new AnonymousObserver<T>(onNext));
}
