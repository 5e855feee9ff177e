using System.Collections.ObjectModel;

namespace SelmeZa.UI.Utils;

public static class ObservableCollectionExtensions
{
    /// <summary>
    /// Adds all items from the given enumerable to the observable collection.
    /// </summary>
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            // Each Add raises its own CollectionChanged event.
            collection.Add(item);
        }
    }
    
    /// <summary>
    /// Removes all items from the collection that are present in the given enumerable.
    /// </summary>
    public static void RemoveMany<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // ToArray takes a snapshot first, so the items may come from this same collection. Remove
        // drops only the first match for each item.
        foreach (var item in items.ToArray())
            collection.Remove(item);
    }
}
