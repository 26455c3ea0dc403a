/*
 * Runs one sequence against the memory cache and then the hard-disk cache for Item: save three
 * items for today, check the day, list what loads, mark the day dirty and check again, then clear
 * it and report what Load returns. Each step's result is printed to the console.
 */
using System;
using System.Collections.Generic;
using Caches.DataCaches;

namespace Example
{
    public class Item
    {
        public string Name { get; set; }
    }

    class Program
    {
        static void Main()
        {
            // Read once, so both passes and every call inside them name the same moment and so the
            // same day.
            DateTime today = DateTime.Now;
            foreach (CacheStyles style in new[] { CacheStyles.MemoryStyle, CacheStyles.HardDiskStyle })
            {
                AbstractCache<Item> cache = AbstractCache<Item>.getCache(style);
                cache.Save(new List<Item> { new Item { Name = "apple" }, new Item { Name = "pear" }, new Item { Name = "plum" } }, today);
                Console.WriteLine(style + " exitCache: " + cache.exitCache(today));
                foreach (Item item in cache.Load(today))
                {
                    Console.WriteLine("  " + item.Name);
                }
                cache.setDirty(today);
                Console.WriteLine(style + " exitCache after setDirty: " + cache.exitCache(today));
                cache.clearCache(today);
                IList<Item> after = cache.Load(today);
                // Load can give null after clearCache, as the disk-style tests expect, so the
                // count is printed only when a list came back.
                Console.WriteLine(style + " Load after clearCache: " + (after == null ? "null" : after.Count + " items"));
            }
        }
    }
}
