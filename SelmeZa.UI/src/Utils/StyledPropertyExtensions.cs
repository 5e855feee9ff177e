using Avalonia;

namespace SelmeZa.UI.Utils;

internal static class StyledPropertyExtensions
{
    /// <summary>
    /// Subscribes to property changes of the specified object.
    /// </summary>
    /// <remarks>
    /// This is a helper method to subscribe to property changes of a specific object.
    /// It simplifies the subscription process by filtering events based on the sender.
    /// </remarks>
    public static IDisposable OnChange<T>(
        this StyledProperty<T> source,
        AvaloniaObject receiver,
        Action<AvaloniaPropertyChangedEventArgs<T>> handler) =>
        source.Changed.Subscribe(args =>
        {
            // Changed fires for every object that has this property, so only the receiver's
            // changes reach the handler. The receiver and handler are held until the result is
            // disposed.
            if (args.Sender.Equals(receiver))
            {
                handler(args);
            }
        });
}
