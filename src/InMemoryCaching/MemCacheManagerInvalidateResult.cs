using System;
using System.Diagnostics;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Holds information about an invalidation attempt.
/// </summary>
public sealed class MemCacheManagerInvalidateResult
{
    private readonly IMemCacheManagerNotification[] _notifications;

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheManagerInvalidateResult"/> class. 
    /// </summary>
    /// <param name="notifications">Notifications made to notification object.</param>
    internal MemCacheManagerInvalidateResult(IMemCacheManagerNotification[] notifications)
    {
        // Holds the observer snapshot taken under the manager's lock; it is called later from
        // CheckCallNotifications, outside that lock.
        this._notifications = notifications;
    }

    /// <summary>
    /// Gets an empty object that does not hold any data. Used when no invalidation attempt is made.
    /// </summary>
    public static MemCacheManagerInvalidateResult Empty => new(notifications: null);

    /// <summary>
    /// Performs notification to objected that registered for it in memory cache engine.
    /// </summary>
    public void CheckCallNotifications()
    {
        // A null or empty array, as in Empty, means nothing to notify.
        if (this._notifications is { Length: > 0 })
        {
            foreach (var notification in this._notifications)
            {
                // The sender passed to observers is this result object, not the manager.
                notification.OnInvalidatedData(this, EventArgs.Empty);
            }

            Trace.WriteLine("[MemCache] Finished notifying of invalidating data.");
        }
    }
}
