namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Represents how a cache operation should be performed
/// </summary>
public enum MemCacheUsage
{
    /// <summary>
    /// Default cache usage behavior
    /// </summary>
    Default,

    /// <summary>
    /// Don't use cache for this data
    /// </summary>
    BypassCache,

    /// <summary>
    /// Make sure to use cache for this item
    /// </summary>
    UseCache,
}
