/*
 * xUnit tests that fix how AbstractCache<T> behaves in both styles. getCache with a style returns
 * a shared instance that the parameterless getCache then returns, until setStyle switches it.
 * Entries are kept per calendar day, setDirty makes one day stale until the next Save, and
 * clearCache drops the day. Each test uses a day of its own, and most end by clearing it so later
 * runs start empty. For a missing day, the memory style's Load gives an empty list, while the disk
 * style's gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caches.DataCaches;
using Xunit;

namespace Caches.Tests
{
    // The statics of AbstractCache<T> are per closed T, so each test class has an item type of
    // its own and the classes can run in parallel.
    public class SharedItem { public string Name { get; set; } }
    public class OtherItem { public string Name { get; set; } }
    public class MemoryItem { public string Name { get; set; } }
    public class DiskItem { public string Name { get; set; } }

    public class SharedCacheTests
    {
        [Fact]
        public void GetCacheOfTheStyleInUseKeepsTheSharedInstance()
        {
            DateTime day = new DateTime(2026, 3, 1, 9, 0, 0);
            var list = new List<SharedItem> { new SharedItem { Name = "a" } };
            AbstractCache<SharedItem>.getCache(CacheStyles.MemoryStyle).Save(list, day);

            AbstractCache<SharedItem> memory = AbstractCache<SharedItem>.getCache(CacheStyles.MemoryStyle);
            Assert.True(memory.exitCache(day));
            Assert.Same(list, memory.Load(day));
            // OtherItem closes a different generic type, so its memory cache has no entry for the
            // day that SharedItem saved.
            Assert.False(AbstractCache<OtherItem>.getCache(CacheStyles.MemoryStyle).exitCache(day));

            AbstractCache<SharedItem> disk = AbstractCache<SharedItem>.getCache(CacheStyles.HardDiskStyle);
            Assert.NotSame(memory, disk);
            // After asking for the disk style, the parameterless getCache returns that disk
            // instance rather than the memory one.
            Assert.Same(disk, AbstractCache<SharedItem>.getCache());
            memory.clearCache(day);

            // setStyle alone changes what the parameterless getCache returns, with no styled
            // getCache call in between.
            AbstractCache<SharedItem>.setStyle(CacheStyles.MemoryStyle);
            Assert.NotSame(disk, AbstractCache<SharedItem>.getCache());
        }
    }

    public class MemoryCacheTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, but getCache hands back the one shared
        /// memory cache, so tests in this class share entries through it.
        /// </summary>
        AbstractCache<MemoryItem> cache = AbstractCache<MemoryItem>.getCache(CacheStyles.MemoryStyle);

        [Fact]
        public void SaveThenLoadGivesTheDaysList()
        {
            DateTime day = new DateTime(2026, 3, 2, 8, 0, 0);
            var list = new List<MemoryItem> { new MemoryItem { Name = "a" }, new MemoryItem { Name = "b" } };
            cache.Save(list, day);
            // Ten hours later on the same date still finds the saved list, and the next date gives
            // an empty list rather than null.
            Assert.Equal(list, cache.Load(day.AddHours(10)));
            Assert.Empty(cache.Load(day.AddDays(1)));
            // Callers on several threads save to the one shared cache at once.
            Task.WaitAll(Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                // Four tasks of 5000 calls each make 20,000 saves of the same list and day, and
                // WaitAll rethrows if any of them failed.
                for (int i = 0; i < 5000; i++) cache.Save(list, day);
            }, TaskCreationOptions.LongRunning)).ToArray());
            cache.clearCache(day);
        }

        [Fact]
        public void ExitCacheIsTrueForEveryMomentOfTheSavedDayOnly()
        {
            DateTime day = new DateTime(2026, 3, 3);
            Assert.False(cache.exitCache(day));
            // Saving at noon marks the whole date, so a check at its midnight already sees the
            // entry.
            cache.Save(new List<MemoryItem>(), day.AddHours(12));
            Assert.True(cache.exitCache(day));
            // One tick before the next midnight still belongs to the saved day, while that
            // midnight itself does not.
            Assert.True(cache.exitCache(day.AddDays(1).AddTicks(-1)));
            Assert.False(cache.exitCache(day.AddDays(1)));
            cache.clearCache(day);
        }

        [Fact]
        public void SetDirtyMakesTheDayStaleUntilItIsSavedAgain()
        {
            DateTime day = new DateTime(2026, 3, 4);
            var list = new List<MemoryItem>();
            cache.Save(list, day);
            // Marking the following day dirty leaves this day's entry as it was.
            cache.setDirty(day.AddDays(1));
            Assert.True(cache.exitCache(day));
            cache.setDirty(day);
            Assert.False(cache.exitCache(day));
            cache.Save(list, day);
            Assert.True(cache.exitCache(day));
            cache.clearCache(day);
        }

        [Fact]
        public void ClearCacheDropsTheDaysList()
        {
            DateTime day = new DateTime(2026, 3, 5);
            cache.Save(new List<MemoryItem> { new MemoryItem { Name = "a" } }, day);
            cache.clearCache(day);
            Assert.False(cache.exitCache(day));
            Assert.Empty(cache.Load(day));
        }
    }

    public class HardDiskCacheTests
    {
        AbstractCache<DiskItem> cache = AbstractCache<DiskItem>.getCache(CacheStyles.HardDiskStyle);

        // Off Windows the name holds no folder separator, so the file lands in the working directory.
        static string FileName(DateTime day)
        {
            // The name is built from the type name, the day as dd-MM-yyyy and a fixed extension,
            // so every time of day on one date maps to the same file.
            return @"C:\Temps\" + nameof(DiskItem) + day.ToString("dd-MM-yyyy") + ".PKNKTemp";
        }

        [Fact]
        public void SaveWritesTheFileAndLoadReadsItBack()
        {
            DateTime day = new DateTime(2026, 4, 1, 12, 0, 0);
            cache.Save(new List<DiskItem> { new DiskItem { Name = "a" }, new DiskItem { Name = "b" } }, day);
            Assert.True(File.Exists(FileName(day)));
            // Loading at midnight reads the file that was saved at noon, because both times give
            // the same file name.
            Assert.Equal(new[] { "a", "b" }, cache.Load(day.Date).Select(item => item.Name));
            cache.clearCache(day);
        }

        [Fact]
        public void LoadOfAMissingOrUnreadableFileGivesNull()
        {
            DateTime day = new DateTime(2026, 4, 2);
            Assert.Null(cache.Load(day));
            // Text that is not a serialized list makes Load return null instead of throwing.
            File.WriteAllText(FileName(day), "not a list");
            Assert.Null(cache.Load(day));
            cache.clearCache(day);
        }

        [Fact]
        public void ExitCacheNeedsTheFileAndAnEntryThatIsNotDirty()
        {
            DateTime day = new DateTime(2026, 4, 3);
            Assert.False(cache.exitCache(day));
            // A file left by an earlier run has no entry, so its age is unknown.
            File.WriteAllText(FileName(day), "");
            Assert.False(cache.exitCache(day));
            cache.Save(new List<DiskItem> { new DiskItem { Name = "a" } }, day);
            // Twenty-three hours after the saved midnight is still within the day, and the next
            // day is not.
            Assert.True(cache.exitCache(day.AddHours(23)));
            Assert.False(cache.exitCache(day.AddDays(1)));
            // A dirty entry fails the check even though the file is still on disk.
            cache.setDirty(day);
            Assert.False(cache.exitCache(day));
            cache.clearCache(day);
        }

        [Fact]
        public void ClearCacheDeletesTheFile()
        {
            DateTime day = new DateTime(2026, 4, 4);
            cache.Save(new List<DiskItem>(), day);
            // clearCache has to remove the file Save wrote, so Load then returns null, as it does
            // for a missing file.
            cache.clearCache(day);
            Assert.False(File.Exists(FileName(day)));
            Assert.False(cache.exitCache(day));
            Assert.Null(cache.Load(day));
        }
    }
}
