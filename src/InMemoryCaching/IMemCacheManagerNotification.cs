namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Represents a client that implements notification for the MemCacheManager
/// </summary>
public interface IMemCacheManagerNotification
{
    /// <summary>
    /// Triggered by MemCacheManager when data has been invalidated
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    void OnInvalidatedData(object sender, EventArgs args);

    /// <summary>
    /// Triggered by MemCacheManager when the cache has been scavenged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    void OnScavenged(object sender, EventArgs args);
}
