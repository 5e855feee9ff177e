/*
 * Thread-safe cache holding, per device, the latest DeviceStats and DeviceEntity, keyed by the
 * NameId string representation. Stats and data source arrive through separate update methods, and
 * each one merges into the existing record with `with`, so setting one half keeps the other. Only
 * names that parse as DeviceId are stored. One lock serializes every read, write and prune, and
 * ClearAllExcept drops entries whose devices are absent from a given list.
 */
using System.Collections.Concurrent;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Models;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common;

public class DeviceCache
{
    private readonly ConcurrentDictionary<string, CachedItem> __Cache = new();
    private readonly object __Lock = new();

    public void UpdateStats(NameId nameId, DeviceStats? stats)
    {
        // Names that are not DeviceId are dropped without error.
        if (nameId is not DeviceId)
        {
            return;
        }

        lock (__Lock)
        {
            if (__Cache.TryGetValue(nameId.Representation, out var item))
            {
                // The read item is the comparand; because the lock is held, nothing changes it in
                // between, so the update succeeds.
                __Cache.TryUpdate(nameId.Representation, item with { Stats = stats }, item);
            }
            else
            {
                // Device stays null until UpdateDataSource supplies it for the same key.
                __Cache.TryAdd(nameId.Representation, new CachedItem(stats, null));   
            }
        }
    }

    public void UpdateDataSource(DeviceEntity? deviceEntity)
    {
        var representation = deviceEntity?.NameId;
        // A null entity, a null NameId or a non-device name all end here.
        if (representation?.ParseNameId() is not DeviceId)
        {
            return;
        }
        
        lock (__Lock)
        {
            if (__Cache.TryGetValue(representation, out var item))
            {
                __Cache.TryUpdate(representation, item with { Device = deviceEntity }, item);
            }
            else
            {
                __Cache.TryAdd(representation, new CachedItem(null, deviceEntity));   
            }
        }
    }

    public DeviceStats? GetStats(NameId nameId)
    {
        lock (__Lock)
        {
            // Null means either no entry or an entry whose stats were never set.
            return __Cache.TryGetValue(nameId.Representation, out var item) ? item.Stats : null;
        }
    }

    public DeviceEntity? GetDataSource(NameId nameId)
    {
        lock (__Lock)
        {
            return __Cache.TryGetValue(nameId.Representation, out var item) ? item.Device : null;
        }
    }

    public void ClearAllExcept(IList<DeviceId> nameIds)
    {
        // Keys are collected first and removed afterwards, so the dictionary is not changed inside
        // the enumeration.
        var remove = new List<string>();
        lock (__Lock)
        {
            foreach (var (key, _) in __Cache)
            {
                // Each key is parsed again and matched with DeviceId equality; an empty list
                // removes every entry.
                if (!nameIds.Contains(key.ParseNameId()))
                {
                    remove.Add(key);
                }
            }
            
            foreach (var key in remove)
            {
                __Cache.Remove(key, out _);
            }
        }
    }
    
    /// <summary>
    /// A positional record, so `with` copies it and replaces one property.
    /// </summary>
    private record CachedItem(DeviceStats? Stats, DeviceEntity? Device);
}
