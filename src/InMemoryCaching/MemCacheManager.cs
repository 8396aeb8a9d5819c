using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching.BackendStorage;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Manager that manages in-memory caching of data.
/// </summary>
public class MemCacheManager : IDisposable
{
    /// <summary>
    /// Guards the counters, storage calls and the observer list. doScavenge holds it while calling
    /// cleanupOldEntries, which takes it again on the same thread; System.Threading.Lock allows
    /// that.
    /// </summary>
    private readonly Lock _thisLock = new();
    /// <summary>
    /// Holds 0 or 1 as a long so Interlocked can read and write it safely from the timer thread.
    /// </summary>
    private long _isScavengeRunning;
    private bool _isActive = true;
    private int _addCount;
    private Timer _backgroundScavengerTimer;
    private int _hitCount;
    private DateTime _lastScavengeRunTime = DateTime.MinValue;
    private int _missCount;
    /// <summary>
    /// Created on the first registration and reset to null on dispose, so readers check for null
    /// first.
    /// </summary>
    private volatile List<IMemCacheManagerNotification> _notifications;
    private int _removeCount;
    private int _scavengeRunCount;
    private MemCacheBackendStorage _storage;

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheManager"/> class.
    /// </summary>
    public MemCacheManager()
    {
        this._storage = new MemCacheBackendStorage(this);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="MemCacheManager"/> is active.
    /// </summary>
    public bool IsActive
    {
        get => this._isActive;
        set
        {
            // Setting the value it already has does nothing, so the initial true never starts a
            // timer; StartScavenge must be called for that. Start or stop runs before the flag
            // changes.
            if (this._isActive != value)
            {
                if (value)
                {
                    // If we become active, make sure we start scavenge.
                    this.StartScavenge();
                }
                else
                {
                    // If we become inactive, make sure we stop the scavenge.
                    this.StopScavenge();
                }

                this._isActive = value;
            }
        }
    }

    /// <summary>
    /// Gets the status information.
    /// </summary>
    /// <value>The status information.</value>
    public MemCacheManagerStatusInformation StatusInformation
    {
        get
        {
            lock (this._thisLock)
            {
                // Storage is null after dispose and this getter does not check for it, so the
                // count falls back to 0.
                var itemsInCacheCount = this._storage?.TotalItemsInCacheCount ?? 0;
                return new MemCacheManagerStatusInformation(
                    this._hitCount,
                    this._missCount,
                    itemsInCacheCount,
                    this._addCount,
                    this._removeCount,
                    this._scavengeRunCount,
                    this._lastScavengeRunTime);
            }
        }
    }

    /// <summary>
    /// Gets the configuration object used by the caching.
    /// </summary>
    internal MemCacheManagerConfiguration Configuration { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is scavenge running.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is scavenge running; otherwise, <c>false</c>.
    /// </value>
    public bool IsScavengeRunning
    {
        get => Interlocked.Read(ref this._isScavengeRunning) == 1;
        private set => Interlocked.Exchange(ref this._isScavengeRunning, value ? 1 : 0);
    }

    /// <summary>
    /// Gets a value indicating whether this instance has been disposed.
    /// </summary>
    public bool IsDisposed { get; private set; }

    #region IDisposable Members
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    public void Dispose()
    {
        this.doDispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Initializes the MemCacheManager
    /// </summary>
    /// <param name="configuration">Configuration to initialize with.</param>
    public void Initialize(MemCacheManagerConfiguration configuration)
    {
        this.checkThrowIsDisposed();

        // Until this runs, Configuration is null, so StartScavenge and cleanupOldEntries both do
        // nothing.
        this.Configuration = configuration;
    }
    #endregion

    /// <summary>
    /// Destructor.
    /// </summary>
    ~MemCacheManager()
    {
        this.doDispose();
    }

    /// <summary>
    /// Clears all data in cache.
    /// </summary>
    /// <returns>An object holding information about the cache invalidation.</returns>
    public MemCacheManagerInvalidateResult InvalidateData(Func<string, bool> checkRemoveItem = null)
    {
        Trace.WriteLine("[MemCache] About to clear cache.");

        this.checkThrowIsDisposed();

        IMemCacheManagerNotification[] notifications;
        lock (this._thisLock)
        {
            var itemsInCacheCount = this._storage?.TotalItemsInCacheCount ?? 0;
            if ((this._storage != null) && (itemsInCacheCount > 0))
            {
                this._storage.InvalidateData(checkRemoveItem);
                this._removeCount += itemsInCacheCount - this._storage.TotalItemsInCacheCount;

                // The observers are copied under the lock and handed back in the result, so the
                // caller runs them through CheckCallNotifications after the lock is released.
                // Observers are collected only when the cache held items.
                notifications = this._notifications?.Count > 0
                    ? this._notifications.ToArray()
                    : null;
            }
            else
            {
                notifications = null;
            }

            Trace.WriteLine(
                $"[MemCache] Finished clearing cache, removed {itemsInCacheCount} items.");
        }

        return new MemCacheManagerInvalidateResult(notifications);
    }

    /// <summary>
    /// Starts the background scavenge.
    /// </summary>
    public void StartScavenge()
    {
        this.checkThrowIsDisposed();

        if (this._storage?.SupportsCleanupOldEntries == true && this.Configuration?.AllowBackgroundScavenging == true)
        {
            Trace.WriteLine("[MemCache] Constructing asynchronous cache back-end.");
            // The interval is in seconds and is used for both the first delay and the period. The
            // default 60 gives 60000 ms, so the first run comes one interval after starting.
            // A timer that is already running is kept, so a second start does not leave one behind.
            this._backgroundScavengerTimer ??= new Timer(
                this.doScavenge,
                state: null,
                this.Configuration.BackgroundScavengerIntervalSeconds * 1000,
                this.Configuration.BackgroundScavengerIntervalSeconds * 1000);
        }
        else
        {
            Trace.WriteLine("[MemCache] Cache back-end does not support scavening. Not starting.");
        }
    }

    /// <summary>
    /// Stops the background scavenge. 
    /// </summary>
    public void StopScavenge()
    {
        this.checkThrowIsDisposed();

        Timer asyncTimer;
        lock (this._thisLock)
        {
            asyncTimer = this._backgroundScavengerTimer;
            // The field is cleared before Dispose, so later calls see no timer.
            this._backgroundScavengerTimer = null;
        }

        if (asyncTimer != null)
        {
            asyncTimer.Dispose();

            // If we are running, wait for finish up. The wait is outside the lock, because a run
            // that has set the flag still needs the lock to finish.
            while (this.IsScavengeRunning)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Registers a notification object that will be called by memory cache when data changes.
    /// </summary>
    /// <param name="notification">The notification object.</param>
    public void RegisterNotification(IMemCacheManagerNotification notification)
    {
        this.checkThrowIsDisposed();

        if (this._notifications == null)
        {
            lock (this._thisLock)
            {
                // CompareExchange installs the list only if it is still null, so it is created
                // once.
                Interlocked.CompareExchange(ref this._notifications, [], null);
            }
        }

        lock (this._thisLock)
        {
            // A notification that is already registered is not added a second time.
            if (!this._notifications.Contains(notification))
            {
                this._notifications.Add(notification);
            }
        }
    }

    private void checkThrowIsDisposed()
    {
        if (this.IsDisposed)
        {
            throw new ObjectDisposedException(nameof(MemCacheManager));
        }
    }

    /// <summary>
    /// Unregisters a notification object that will be called by memory cache when data changes.
    /// </summary>
    /// <param name="notification">The notification object.</param>
    public void UnregisterNotification(IMemCacheManagerNotification notification)
    {
        // After dispose the list is null, so unregistering does nothing instead of throwing.
        if (this._notifications != null)
        {
            lock (this._thisLock)
            {
                this._notifications.Remove(notification);
            }
        }
    }

    /// <summary>
    /// Called from both Dispose and the finalizer; the IsDisposed check makes a second call do
    /// nothing.
    /// </summary>
    private void doDispose()
    {
        if (!this.IsDisposed)
        {
            // StopScavenge must run before IsDisposed is set, because it throws
            // ObjectDisposedException once the flag is true.
            this.StopScavenge();
            this.IsDisposed = true;
            this._isActive = false;
            this._backgroundScavengerTimer = null;
            this._storage = null;
            this._notifications = null;
            this.Configuration = null;
        }
    }

    /// <summary>
    /// Retrieves cached data by key.
    /// </summary>
    /// <param name="key">The key used to identify the cache entry.</param>
    /// <param name="fallback">The object to return if cached object does not exist.</param>
    /// <returns>Retrieved data from cache or fallback if none was found.</returns>
    public object GetData(string key, object fallback = null)
    {
        this.checkThrowIsDisposed();

        // When the manager is inactive, or the key is null or empty, the fallback is returned
        // without counting a miss.
        if (this._isActive && !string.IsNullOrEmpty(key))
        {
            lock (this._thisLock)
            {
                // Entries are stored by hash, and the stored key is compared so that another key
                // with the same hash misses. string.GetHashCode differs between process runs, so
                // hashes only make sense inside this process.
                var hash = key.GetHashCode();

                if (this._storage != null && this._storage.GetData(hash, out var holder) && holder?.Key == key)
                {
                    // A hit returns the stored item even when it is null; the fallback is only
                    // used on a miss.
                    var result = holder?.Item;
                    this._hitCount++;
                    return result;
                }
                else
                {
                    this._missCount++;
                    return fallback;
                }
            }
        }
        else
        {
            return fallback;
        }
    }

    /// <summary>
    /// Sets data objects in cache.
    /// </summary>
    /// <param name="key">The key used to identify the cache entry.</param>
    /// <param name="data">The data to put in cache.</param>
    public void SetData(string key, object data)
    {
        this.checkThrowIsDisposed();

        if (this._isActive && !string.IsNullOrEmpty(key))
        {
            lock (this._thisLock)
            {
                var hash = key.GetHashCode();

                var holder = new MemCacheItemHolder<object>(hash, key, data);
                this._storage?.SetData(hash, holder);
                this._addCount++;
            }
        }
    }

    /// <summary>
    /// Removes data objects in cache.
    /// </summary>
    /// <param name="key">The key used to identify the cache entry.</param>
    /// <returns><c>true</c> if data is removed; otherwise <c>false</c>.</returns>
    public bool RemoveData(string key)
    {
        this.checkThrowIsDisposed();

        var result = false;

        if (this._isActive && !string.IsNullOrEmpty(key))
        {
            lock (this._thisLock)
            {
                var hash = key.GetHashCode();

                if (this._storage != null)
                {
                    result = this._storage.RemoveData(hash);
                }

                if (result)
                {
                    this._removeCount++;
                }
            }
        }

        return result;
    }

    private void cleanupOldEntries()
    {
        // A timer run can still reach here after Dispose; it does nothing then instead of throwing
        // on a thread-pool thread.
        if (this.IsDisposed)
        {
            return;
        }

        lock (this._thisLock)
        {
            // Runs only when configuration exists, the storage supports cleanup and holds items,
            // and background scavenging is allowed.
            if ((this.Configuration != null) &&
                (this._storage is { SupportsCleanupOldEntries: true, TotalItemsInCacheCount: > 0 } &&
                 this.Configuration.AllowBackgroundScavenging))
            {
                Trace.WriteLine("[MemCache] Started to clean up old entries.");
                var removedItems = this._storage.CleanupOldEntries();
                this._removeCount += removedItems;

                Trace.WriteLine($"[MemCache] Finished to clean up old entries, removed {removedItems} items.");
            }
        }
    }

    /// <summary>
    /// Runs the scavenge manually.
    /// </summary>
    public void ManualScavenge()
    {
        this.checkThrowIsDisposed();

        // Uses the same path as the timer callback and returns at once if a scavenge is already
        // running.
        this.doScavenge(null);
    }

    private void doScavenge(object state)
    {
        // A timer callback already queued can run after Dispose; an exception here would end the
        // process, so it returns instead. ManualScavenge checks for dispose itself.
        if (this.IsDisposed)
        {
            return;
        }

        // Checks and sets the flag in one step, so two runs starting together can't both pass.
        if (Interlocked.CompareExchange(ref this._isScavengeRunning, 1, 0) == 1)
        {
            Trace.WriteLine("[MemCache] Scavenging is already running, not starting again.");
            return;
        }

        try
        {
            Trace.WriteLine("[MemCache] Started scavenge.");

            IMemCacheManagerNotification[] notifications;
            lock (this._thisLock)
            {
                // The run count and time are updated even when cleanupOldEntries has nothing to
                // remove.
                this._scavengeRunCount++;

                this.cleanupOldEntries();

                // Local time. It stays DateTime.MinValue until the first run.
                this._lastScavengeRunTime = DateTime.Now;

                notifications = this._notifications?.Count > 0
                    ? this._notifications.ToArray()
                    : null;
            }

            Trace.WriteLine("[MemCache] Finished scavenge.");

            // Observers are called after the lock is released, so a callback that uses the manager
            // does not run while the lock is held.
            if (notifications != null)
            {
                foreach (var notification in notifications)
                {
                    notification.OnScavenged(this, EventArgs.Empty);
                }

                Trace.WriteLine("[MemCache] Finished notifying about scavenge.");
            }
        }
        finally
        {
            // Cleared in finally, so an exception from cleanup or from an observer does not leave
            // StopScavenge waiting forever.
            this.IsScavengeRunning = false;
        }
    }

    /// <summary>
    /// Checks if a cache access want data from cache or not.
    /// </summary>
    /// <param name="memCacheInformation">Cache information. Or <c>null</c> if no cache is to be used.</param>
    /// <returns><c>true</c> if cache is to be used otherwise <c>false</c>.</returns>
    public bool CheckWantCache(MemCacheInformation memCacheInformation)
    {
        this.checkThrowIsDisposed();

        if (!this._isActive)
        {
            return false;
        }

        // A null argument means the caller wants no cache. A usage value outside the three handled
        // ones throws.
        if (memCacheInformation == null)
        {
            return false;
        }

        return memCacheInformation.Usage switch
        {
            MemCacheUsage.Default => true,
            MemCacheUsage.BypassCache => false,
            MemCacheUsage.UseCache => true,
            _ => throw new ArgumentOutOfRangeException(nameof(memCacheInformation))
        };
    }
}
