/*
 * Holds the bookkeeping record for one cached day: its cache name, when it was stored, and a dirty
 * flag. AbstractCache reads Dirty and Time to decide whether an entry is still usable.
 */
using System;

namespace Caches.CacheStates
{
    public class  States
    {
        /// <summary>
        /// dirty == true 代表缓存已过期
        /// </summary>
        public bool Dirty{
            get { return _Dirty; }
            set { _Dirty = value; }
        }
        public DateTime Time {
            get { return _Time; }
            set { _Time = value; }
        }
        public string CacheName {
            get { return _CacheName; }
            set { _CacheName = value; }
        }

        private string _CacheName = "";
        /// <summary>
        /// This defaults to the moment of construction, so a record built without a time counts as
        /// freshly stored.
        /// </summary>
        private DateTime _Time = DateTime.Now;
        private bool _Dirty = false;

        public States() { }
        public States(string cacheName, DateTime time)
        {
            this.CacheName = cacheName;
            this.Time = time;
        }
        public States(string cacheName, DateTime time, bool dirty)
        {
            this.CacheName = cacheName;
            this.Time = time;
            this.Dirty = dirty;
        }
    }
}
