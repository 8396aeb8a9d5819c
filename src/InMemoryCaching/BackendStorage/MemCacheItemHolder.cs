/*
 * Wraps a cached item with its dictionary key, its string key and the local time it was created.
 */
namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching.BackendStorage;

public class MemCacheItemHolder<T>(
    int dicKey,
    string key,
    T item)
{
    public int DicKey { get; } = dicKey;

    public string Key { get; } = key;

    public T Item { get; } = item;

    public DateTime DateCreated { get; } = DateTime.Now;

    /// <summary>
    /// An entry expires once ObjectInCacheMaxLiveTimeSeconds have passed since creation; with no
    /// Configuration the limit is zero seconds.
    /// </summary>
    internal bool CheckIfRemove(MemCacheManager memCacheManager) => DateCreated.AddSeconds(memCacheManager.Configuration?.ObjectInCacheMaxLiveTimeSeconds ?? 0) < DateTime.Now;
}
