using System.Configuration;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Holds settings for <see cref="MemCacheManager"/>.
/// </summary>
public class MemCacheManagerConfiguration
{
    /// <summary>
    /// Gets or sets a value indicating how long (in seconds) an object will exist in the cache, before considered old.
    /// </summary>
    /// <value>The maximum time seconds a cached object live.</value>
    public int ObjectInCacheMaxLiveTimeSeconds { get; set; } = ConvertHelper.ToInt32(
        ConfigurationManager.AppSettings["ralvenor:memCache.ObjectInCacheMaxLiveTimeSeconds"], 30);

    /// <summary>
    /// Gets or sets the interval between background scavenges.
    /// If turned off, no scavenging is run, thus no old cached data is removed.
    /// </summary>
    /// <value>
    /// The background scavenger interval seconds.
    /// </value>
    public int BackgroundScavengerIntervalSeconds { get; set; } = ConvertHelper.ToInt32(
        ConfigurationManager.AppSettings["ralvenor:memCache.BackgroundScavengerIntervalSeconds"], 60);

    /// <summary>
    /// Gets or sets the number of objects allowed in cache before cache starts scavening.
    /// When cache is scavening it is removing old items based on other settings.
    /// </summary>
    /// <value>
    /// The number of objects allowed in memory cache before it starts scavening.
    /// </value>
    /// <remarks>
    /// Default for attribial scavenging is 1000.
    /// </remarks>
    public int MaximumObjectsInCacheBeforeScavening { get; set; } = ConvertHelper.ToInt32(
        ConfigurationManager.AppSettings["ralvenor:memCache.MaximumObjectsInCacheBeforeScavening"], 1000);

    /// <summary>
    /// Gets or sets the objects to remove when scavening cache.
    /// </summary>
    /// <value>
    /// The objects to remove when scavening.
    /// </value>
    public int ObjectsToRemoveWhenScavening { get; set; } = ConvertHelper.ToInt32(
        ConfigurationManager.AppSettings["ralvenor:memCache.ObjectsToRemoveWhenScavening"], 100);

    /// <summary>
    /// Gets or sets a value indicating whether this instance is scavening is allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is scavening allowed; otherwise, <c>false</c>.
    /// </value>
    public bool AllowBackgroundScavenging { get; set; } = ConvertHelper.ToBoolean(
        ConfigurationManager.AppSettings["ralvenor:memCache.AllowBackgroundScavenging"], true);
}
