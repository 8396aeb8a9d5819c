/*
 * Exercises the library from the command line in two steps. First it initializes an in-memory
 * cache, stores and reads one value and prints the cache's counters. Then it writes a folder's
 * files and one generated text entry into a zip file. With fewer than two arguments it prints a
 * usage line and exits with code 1; otherwise it exits with 0.
 */
using Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;
using Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <folder> <zip-file>");
    return 1;
}

// The cache takes its settings from this program's App.config.
using var cache = new MemCacheManager();
var configuration = new MemCacheManagerConfiguration();
cache.Initialize(configuration);
Console.WriteLine($"cache settings: live time {configuration.ObjectInCacheMaxLiveTimeSeconds} s, scavenge every {configuration.BackgroundScavengerIntervalSeconds} s, "
    + $"cap {configuration.MaximumObjectsInCacheBeforeScavening}, remove at least {configuration.ObjectsToRemoveWhenScavening}, "
    + $"background scavenging {configuration.AllowBackgroundScavenging}");

// One add followed by one successful lookup, so the printed status should show at least one add
// and one hit.
cache.SetData("greeting", "hello");
Console.WriteLine($"cached value: {cache.GetData("greeting")}");
var status = cache.StatusInformation;
Console.WriteLine($"cache status: {status.HitCount} hits, {status.MissCount} misses, {status.AddCount} adds, {status.RemoveCount} removes, {status.ItemsInCacheCount} items");

// The folder's files and one string go into the zip file.
var infos = new CompressHeterogeneousInfos();
infos.AddFolder(args[0]);
infos.AddString("Written by the example.", "example.txt");
// Compress writes the items in the order they were added, so the folder's files come before
// example.txt in the archive.
CompressHeterogeneous.Compress(infos, args[1]);
Console.WriteLine($"compressed {infos.Count} items into {args[1]}");
return 0;
