/*
 * Checks MemCacheManager's lookups, adds and removes with their counters, and that keys are
 * matched on more than hash codes. It also covers invalidation by predicate with deferred observer
 * notification, and scavenging by age and by count cap, both manual and on a timer. Other tests
 * cover stopping the timer while a run is blocked, switching the cache off, disposal, and
 * configuration defaults. createCache uses a long lifetime and a large cap so that only the
 * lowered parameter can cause removals.
 */
using System.Diagnostics;
using Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

namespace Ralvenor.VoyagerLibrary.Core.Common.Tests;

public class MemCacheManagerTests
{
    /// <summary>
    /// Counts notifications with Interlocked because the timer test reads Scavenged while runs may
    /// happen on another thread.
    /// </summary>
    private sealed class Observer : IMemCacheManagerNotification
    {
        public int Invalidated;
        public int Scavenged;

        public void OnInvalidatedData(object sender, EventArgs args) => Interlocked.Increment(ref Invalidated);

        public void OnScavenged(object sender, EventArgs args) => Interlocked.Increment(ref Scavenged);
    }

    /// <summary>
    /// Holds a scavenge run at its first trace line, after it has set its running flag and before
    /// it takes the manager's lock.
    /// </summary>
    private sealed class PausingListener : TraceListener
    {
        /// <summary>
        /// Reached tells the test that the run is paused, and Go lets it continue.
        /// </summary>
        public readonly ManualResetEventSlim Reached = new();
        public readonly ManualResetEventSlim Go = new();

        public override void Write(string? message) { }

        /// <summary>
        /// Blocking inside WriteLine holds the thread that writes the trace message, so the test
        /// decides when that scavenge run proceeds.
        /// </summary>
        public override void WriteLine(string? message)
        {
            if (message == "[MemCache] Started scavenge.")
            {
                Reached.Set();
                Go.Wait();
            }
        }
    }

    /// <summary>
    /// The defaults (a one-hour lifetime, a cap of 1000 and a one-minute interval) keep entries
    /// from expiring or being scavenged during a test unless a parameter is lowered.
    /// </summary>
    private static MemCacheManager createCache(int liveSeconds = 3600, int maxObjects = 1000, int removeAtLeast = 100, int intervalSeconds = 60)
    {
        var cache = new MemCacheManager();
        cache.Initialize(new MemCacheManagerConfiguration
        {
            ObjectInCacheMaxLiveTimeSeconds = liveSeconds,
            MaximumObjectsInCacheBeforeScavening = maxObjects,
            ObjectsToRemoveWhenScavening = removeAtLeast,
            BackgroundScavengerIntervalSeconds = intervalSeconds,
            AllowBackgroundScavenging = true,
        });
        return cache;
    }

    [Fact]
    public void StoresLooksUpAndRemoves_CountingEachCall()
    {
        using var cache = createCache();
        cache.SetData("a", "one");
        cache.SetData("b", null!);

        // A stored null counts as a hit and returns null rather than the fallback.
        Assert.Equal("one", cache.GetData("a", "fallback"));
        Assert.Null(cache.GetData("b", "fallback"));
        Assert.Equal("fallback", cache.GetData("missing", "fallback"));
        Assert.True(cache.RemoveData("a"));
        Assert.Equal("fallback", cache.GetData("a", "fallback"));

        var status = cache.StatusInformation;
        // Tally: hits are a and b (2); misses are missing and a after its removal (2); adds 2,
        // removes 1, and one item (b) remains.
        Assert.Equal((2, 2, 2, 1, 1), (status.HitCount, status.MissCount, status.AddCount, status.RemoveCount, status.ItemsInCacheCount));
    }

    [Fact]
    public void GetData_KeyWithTheSameHashAsAStoredOne_Misses()
    {
        var seen = new Dictionary<int, string>();
        string? stored = null, other = null;
        // Builds keys until two different strings share a hash code. String hashes vary per
        // process, so the pair has to be found at run time.
        for (var i = 0; other == null; i++)
        {
            var candidate = "key" + i;
            if (!seen.TryAdd(candidate.GetHashCode(), candidate))
            {
                (stored, other) = (seen[candidate.GetHashCode()], candidate);
            }
        }

        using var cache = createCache();
        cache.SetData(stored!, 1);

        // A miss here shows the cache compares the keys themselves, not just their hash codes.
        Assert.Equal("fallback", cache.GetData(other, "fallback"));
        Assert.Equal(1, cache.GetData(stored!));
    }

    [Fact]
    public void InvalidatesByPredicateAndAll_NotifyingRegisteredObservers()
    {
        using var cache = createCache();
        var observer = new Observer();
        cache.RegisterNotification(observer);
        cache.SetData("user:1", 1);
        cache.SetData("user:2", 2);
        cache.SetData("order:1", 3);

        // Matching entries are removed at once, but observers are called only through
        // CheckCallNotifications on the result, once per call even though two keys went.
        var result = cache.InvalidateData(key => key.StartsWith("user:"));
        Assert.Equal(0, observer.Invalidated);
        result.CheckCallNotifications();
        Assert.Equal(1, observer.Invalidated);
        Assert.Null(cache.GetData("user:1"));
        Assert.Equal(3, cache.GetData("order:1"));

        // Clearing everything notifies once more; after unregistering, a further invalidation
        // leaves the count at 2.
        cache.InvalidateData().CheckCallNotifications();
        Assert.Equal(0, cache.StatusInformation.ItemsInCacheCount);
        Assert.Equal(2, observer.Invalidated);

        cache.UnregisterNotification(observer);
        cache.SetData("x", 1);
        cache.InvalidateData().CheckCallNotifications();
        Assert.Equal(2, observer.Invalidated);
    }

    [Fact]
    public void ManualScavenge_DropsExpiredEntries()
    {
        // A lifetime of zero makes every entry expire, and the 20 ms sleep lets the clock move
        // past the insert times.
        using var cache = createCache(liveSeconds: 0);
        var observer = new Observer();
        cache.RegisterNotification(observer);
        cache.SetData("a", 1);
        cache.SetData("b", 2);
        Thread.Sleep(20);

        cache.ManualScavenge();

        var status = cache.StatusInformation;
        Assert.Equal(0, status.ItemsInCacheCount);
        Assert.Equal(2, status.RemoveCount);
        Assert.Equal(1, status.ScavengeRunCount);
        Assert.NotEqual(DateTime.MinValue, status.LastScavengeRunTime);
        Assert.Equal(1, observer.Scavenged);
    }

    [Fact]
    public void ManualScavenge_OverTheCap_RemovesAtLeastTheBatchOfOldest()
    {
        // Four entries against a cap of three, with sleeps so that age order is a, b, c, d.
        // Removing one entry would reach the cap, but removeAtLeast 2 takes a and b.
        using var cache = createCache(maxObjects: 3, removeAtLeast: 2);
        foreach (var key in new[] { "a", "b", "c", "d" })
        {
            cache.SetData(key, key);
            Thread.Sleep(5);
        }

        cache.ManualScavenge();

        Assert.Equal([null, null, "c", "d"], new[] { "a", "b", "c", "d" }.Select(key => cache.GetData(key)));
    }

    [Fact]
    public void StartScavenge_RunsOnTheTimerUntilStopped()
    {
        // A one-second interval; the loop polls up to 10 s for the first timed run before
        // stopping.
        using var cache = createCache(intervalSeconds: 1);
        var observer = new Observer();
        cache.RegisterNotification(observer);

        cache.StartScavenge();
        var waited = 0;
        while (cache.StatusInformation.ScavengeRunCount == 0 && waited < 10000)
        {
            Thread.Sleep(50);
            waited += 50;
        }
        cache.StopScavenge();

        Assert.True(cache.StatusInformation.ScavengeRunCount > 0);
        Assert.True(observer.Scavenged > 0);
    }

    [Fact]
    public void StopScavenge_WhileARunWaitsForTheLock_Returns()
    {
        // Not disposed by using: after a hang, Dispose would wait on the hung stop too.
        var cache = createCache();
        // The timer is started so that StopScavenge has a running timer to stop while the manual
        // run is held.
        cache.StartScavenge();
        var listener = new PausingListener();
        Trace.Listeners.Add(listener);
        try
        {
            // The manual run pauses in the listener, then the stop thread starts, and the 200 ms
            // sleep gives the stop time to block before the run is released.
            var run = new Thread(cache.ManualScavenge) { IsBackground = true };
            var stop = new Thread(cache.StopScavenge) { IsBackground = true };
            run.Start();
            listener.Reached.Wait();
            stop.Start();
            Thread.Sleep(200);
            listener.Go.Set();

            // Both threads are background threads, so a deadlock between the stop and the held run
            // fails this join after 5 s instead of hanging the test process.
            Assert.True(run.Join(5000) && stop.Join(5000));
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
        cache.Dispose();
    }

    [Fact]
    public void SwitchedOffOrDisposed_CacheStepsAside()
    {
        var cache = createCache();
        cache.SetData("a", 1);
        // CheckWantCache is true for default and UseCache information and false for BypassCache
        // and for null.
        Assert.True(cache.CheckWantCache(new MemCacheInformation()));
        Assert.False(cache.CheckWantCache(new MemCacheInformation(MemCacheUsage.BypassCache)));
        Assert.True(cache.CheckWantCache(new MemCacheInformation(MemCacheUsage.UseCache)));
        Assert.False(cache.CheckWantCache(null!));

        // While inactive, GetData returns the fallback and SetData stores nothing: after
        // reactivation a is still there and b is absent.
        cache.IsActive = false;
        Assert.Equal("fallback", cache.GetData("a", "fallback"));
        cache.SetData("b", 2);
        Assert.False(cache.CheckWantCache(new MemCacheInformation(MemCacheUsage.UseCache)));

        cache.IsActive = true;
        Assert.Equal(1, cache.GetData("a"));
        Assert.Null(cache.GetData("b"));

        // After Dispose, reads, writes and scavenges each throw ObjectDisposedException.
        cache.Dispose();
        Assert.Throws<ObjectDisposedException>(() => cache.GetData("a"));
        Assert.Throws<ObjectDisposedException>(() => cache.SetData("a", 1));
        Assert.Throws<ObjectDisposedException>(() => cache.ManualScavenge());
    }

    [Fact]
    public void Configuration_ReadsAppSettings_KeepingDefaultsForMissingOrUnreadableKeys()
    {
        // The expected numbers mix the test configuration's app settings with the defaults used
        // for keys that are missing or can't be parsed.
        var configuration = new MemCacheManagerConfiguration();

        Assert.Equal(45, configuration.ObjectInCacheMaxLiveTimeSeconds);
        Assert.Equal(60, configuration.BackgroundScavengerIntervalSeconds);
        Assert.Equal(250, configuration.MaximumObjectsInCacheBeforeScavening);
        Assert.Equal(100, configuration.ObjectsToRemoveWhenScavening);
        Assert.False(configuration.AllowBackgroundScavenging);
    }
}
