using System;
using System.Linq;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Holds status information for <see cref="MemCacheManager"/>.
/// </summary>
public class MemCacheManagerStatusInformation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheManagerStatusInformation"/> class. 
    /// </summary>
    /// <param name="hitCount">Number of cache hits.</param>
    /// <param name="missCount">Number of cache misses.</param>
    /// <param name="itemsInCacheCount">Number of items in cache.</param>
    /// <param name="addCount">Number of items being added to cache.</param>
    /// <param name="removeCount">Number of items being removed from data cache.</param>
    /// <param name="scavengeRunCount">Number of scavenge runs.</param>
    /// <param name="lastScavengeRunTime">Last time a scavenge was run.</param>
    public MemCacheManagerStatusInformation(int hitCount, int missCount, int itemsInCacheCount, int addCount, int removeCount, int scavengeRunCount, DateTime lastScavengeRunTime)
    {
        // A snapshot taken under the manager's lock; the values do not change afterwards.
        // ItemsInCacheCount is 0 once the manager is disposed. LastScavengeRunTime is local time
        // and stays DateTime.MinValue until the first scavenge.
        this.HitCount = hitCount;
        this.MissCount = missCount;
        this.ItemsInCacheCount = itemsInCacheCount;
        this.AddCount = addCount;
        this.RemoveCount = removeCount;
        this.ScavengeRunCount = scavengeRunCount;
        this.LastScavengeRunTime = lastScavengeRunTime;
    }

    /// <summary>
    /// Number of cache hits.
    /// </summary>
    public int HitCount { get; private set; }

    /// <summary>
    /// Number of cache misses.
    /// </summary>
    public int MissCount { get; private set; }

    /// <summary>
    /// Items in data cache.
    /// </summary>
    public int ItemsInCacheCount { get; private set; }

    /// <summary>
    /// Items being added to data cache.
    /// </summary>
    public int AddCount { get; private set; }

    /// <summary>
    /// Items being removed from data cache.
    /// </summary>
    public int RemoveCount { get; private set; }

    /// <summary>
    /// Number of scavenge runs.
    /// </summary>
    public int ScavengeRunCount { get; private set; }

    /// <summary>
    /// Last time scavenge was run.
    /// </summary>
    public DateTime LastScavengeRunTime { get; private set; }
}
