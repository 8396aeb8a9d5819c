/*
 * Stores cached items for a MemCacheManager in a concurrent dictionary keyed by an int. Each value
 * is a MemCacheItemHolder that also carries its string key and creation time. Lookups, sets and
 * removals go straight to the dictionary. InvalidateData filters entries by their string key, and
 * CleanupOldEntries uses the owner's Configuration first to expire entries and then to trim by
 * age.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching.BackendStorage;

internal class MemCacheBackendStorage
{
    /// <summary>
    /// Maps the int key to its holder; the holder's DicKey repeats this key so trimming by age can
    /// find the entry again.
    /// </summary>
    private readonly ConcurrentDictionary<int, MemCacheItemHolder<object>> _dataCache;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MemCacheManager _owner;

    public MemCacheBackendStorage(MemCacheManager owner)
    {
        _owner = owner;
        _dataCache = new ConcurrentDictionary<int, MemCacheItemHolder<object>>();
    }

    public int TotalItemsInCacheCount => _dataCache.Count;

    public bool SupportsCleanupOldEntries => true;

    /// <summary>
    /// A null predicate clears every entry; otherwise the predicate receives each holder's string
    /// Key, and the entries it accepts are removed.
    /// </summary>
    public void InvalidateData(Func<string, bool> checkRemoveItem)
    {
        if (checkRemoveItem == null)
        {
            _dataCache.Clear();
            return;
        }

        var keysToRemove = _dataCache.Keys.Select(key => new { key, value = _dataCache[key] }).Where(t => checkRemoveItem(t.value?.Key ?? string.Empty)).Select(t => t.key)
            .ToList();
        foreach (var key in keysToRemove) _dataCache.Remove(key, out _);
    }

    public bool GetData(int key, out MemCacheItemHolder<object> result)
    {
        return _dataCache.TryGetValue(key, out result);
    }

    /// <summary>
    /// Overwrites any holder already stored under the same key.
    /// </summary>
    public void SetData(int key, MemCacheItemHolder<object> memCacheItemHolder) => _dataCache[key] = memCacheItemHolder;

    public bool RemoveData(int key)
    {
        return _dataCache.Remove(key, out _);
    }

    /// <summary>
    /// Returns the number of entries actually removed, counting both passes.
    /// </summary>
    public int CleanupOldEntries()
    {
        var cleanedCount = 0;
        // First pass drops entries older than the configured live time.
        var keysToRemove = _dataCache.Keys.Select(key => new { key, info = _dataCache[key] })
            .Where(b => b.info.CheckIfRemove(_owner)).Select(b => b.key).ToList();

        foreach (var key in keysToRemove)
            if (_dataCache.Remove(key, out _))
                cleanedCount++;

        var totalKeys = _dataCache.Count;
        var maxObjectsInCacheBeforeScavening = _owner.Configuration?.MaximumObjectsInCacheBeforeScavening ?? 0;
        // For example, with a limit of 100, 130 entries and ObjectsToRemoveWhenScavening of 50,
        // elementsToRemove is 30, raised to 50, then capped at the entry count. With no
        // Configuration the limit is 0, so every remaining entry is removed.
        if (totalKeys > maxObjectsInCacheBeforeScavening)
        {
            var elementsToRemove = totalKeys - maxObjectsInCacheBeforeScavening;
            if (elementsToRemove < _owner.Configuration?.ObjectsToRemoveWhenScavening) elementsToRemove = (int)_owner.Configuration?.ObjectsToRemoveWhenScavening;

            if (elementsToRemove > totalKeys)
                elementsToRemove = totalKeys;
            // Oldest entries by DateCreated go first; each holder's DicKey gives the dictionary
            // key to remove.
            keysToRemove = _dataCache.Values.OrderBy(v => v?.DateCreated).Take(elementsToRemove).Select(v => v?.DicKey ?? -1).ToList();
            foreach (var key in keysToRemove)
                if (_dataCache.Remove(key, out _))
                    cleanedCount++;
        }


        return cleanedCount;
    }
}
