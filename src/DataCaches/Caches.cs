/*
 * Provides a cache of lists per element type T, keyed by calendar day, with one shared instance
 * per closed type T that callers get through getCache. The base class writes each day's list to a
 * DataContract-serialized file, while MemoryCache keeps the lists in a dictionary instead. Both
 * kinds record each save in a map of States, and exitInBuffer counts an entry as present only if
 * it is not dirty and was saved within the last fifteen minutes. Save must run before exitCache
 * can report true, and setDirty forces the next check to miss.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Caches.CacheStates;


namespace Caches.DataCaches
{
    /// <summary>
    /// 缓存类型
    /// </summary>
    public enum CacheStyles{   
        /// <summary>
        /// 硬盘缓存
        /// </summary>
        HardDiskStyle,
        /// <summary>
        /// 内存缓存
        /// </summary>
        MemoryStyle
    }

    /// <summary>
    /// 缓存类 / 数据类
    /// 所有缓存共用一个静态缓存实例
    /// </summary>
    public class AbstractCache<T>
    {
        
        /// <summary>
        /// 如果缓存超时15分钟则过期
        /// </summary>
        private const long timedirty = 15;

        #region static members:
        //**static buffer =========
        protected static AbstractCache<T> handle = new MemoryCache<T>();  //共同缓存
        /// <summary>
        /// This starts as MemoryStyle to match the initial handle, and setStyle compares against it
        /// to decide whether a new instance is needed.
        /// </summary>
        static CacheStyles _style = CacheStyles.MemoryStyle;             //默认样式
        #endregion

        #region fields:
        /// <summary>
        /// Maps each cache name to its States record and is locked on itself by every reader and
        /// writer. It belongs to one instance, so replacing handle drops all freshness records.
        /// </summary>
        Dictionary<string, States> fileMap = new Dictionary<string, States>();    //映射文件说明群组
        #endregion

        protected AbstractCache() { }

        /// <summary>
        /// 获取缓存名字 以当前时间对应的年月日为准
        /// </summary>
        /// <param name="dateTime">属于当前天(年月日)</param>
        /// <returns></returns>
        protected virtual string getCacheName(DateTime dateTime)
        {
            string path = @"C:\Temps";
            // Only dd-MM-yyyy is used, so two DateTime values on the same day with different times
            // produce the same name and share one entry.
            return path + "\\" + typeof(T).Name + dateTime.ToString("dd-MM-yyyy") + ".PKNKTemp";
        }

        /// <summary>
        /// Get中样的实例
        /// </summary>
        public static AbstractCache<T> getCache(CacheStyles style)
        {
            // setStyle keeps the shared instance while the style stays the same.
            setStyle(style);
            // The returned instance is shared by every caller for this T until a different style
            // is set.
            return handle;
        }

        public static AbstractCache<T> getCache()
        {
            return handle;
        }

        /// <summary>
        /// 设置缓存样式
        /// </summary>
        /// <param name="style"></param>
        public static void setStyle(CacheStyles style)
        {
            // With an unchanged style the existing handle is kept, so its fileMap and any buffered
            // lists survive.
            if (style == _style)
            {
                if (handle == null)
                {
                    handle = new HardDiskCache<T>();
                }
                return;
            }
            // A different style builds a fresh instance, so records and lists held by the old one
            // are no longer reachable through getCache.
            createCache(style);
            _style = style;
        }

        /// <summary>
        /// 创建缓存
        /// </summary>
        /// <param name="style"></param>
        private static void createCache(CacheStyles style)
        {
            switch (style)
            {
                case CacheStyles.HardDiskStyle:
                    handle = new HardDiskCache<T>(); break;
                case CacheStyles.MemoryStyle:
                    handle = new MemoryCache<T>(); break;
            }
        }


        /// <summary>
        /// 判断当前时间是否已经有缓存记录
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public virtual bool exitInBuffer(DateTime dateTime)
        {

            // This returns false when there is no entry, or when the entry is dirty or older
            // than fifteen minutes. A null entry counts as fresh.
            string cname = getCacheName(dateTime);
            States states = null;
            //BUFFER 存在
            lock (fileMap)
            {
                if (fileMap.TryGetValue(cname, out states))
                {
                    if (states != null)
                    {
                        // Example: saved at 10:00 and asked at 10:14, 10:15 < 10:14 is false, so
                        // the entry is fresh. Asked at 10:16, 10:15 < 10:16 is true, so it has
                        // expired.
                        if (states.Dirty == true || states.Time.AddMinutes(timedirty) < DateTime.Now)
                        {                                      // dirty == true 过期了
                            return false;
                        }
                    }
                                                               // 如果找到并且没过期  继续
                    return true;
                }
            }
            // This is reached only when the day has no record at all.
            return false;
        }



        /// <summary>
        /// 判断当前时间是否已经有缓存记录
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public virtual bool exitCache(DateTime dateTime)
        {

            string cname = getCacheName(dateTime);
            // The freshness check runs first, so a file already on disk is ignored until Save
            // records it in this instance's fileMap.
            if (!exitInBuffer(dateTime)) return false;
            if (File.Exists(cname))
            {                                   // 并且文件存在
                return true;
            }
            return false;

        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        /// <param name="dateTime"></param>
        public virtual void clearCache(DateTime dateTime)
        {

            string cname = getCacheName(dateTime);            //获取映射文件
            // Only the file is deleted and the fileMap record stays, so exitCache then fails at
            // File.Exists.
            if (File.Exists(cname))
            {
                try
                {
                    File.Delete(cname);                               //删除映射文件 第一层面二层文件
                }
                catch (Exception Error)
                {
                    throw Error;
                }
            }
        }

        /// <summary>
        /// 如果Cache已经存在则替换
        /// </summary>
        /// <param name="date"></param>
        public virtual void InsertToFilemap(DateTime date)
        {

            string cname = getCacheName(date);
            lock (fileMap)
            {
                // Removing and re-adding replaces any old record with a new, non-dirty States
                // stamped now, which restarts the fifteen-minute window.
                if (fileMap.ContainsKey(cname))
                {
                    fileMap.Remove(cname);
                }
                fileMap.Add(cname, new States(cname, DateTime.Now));
            }
        }



        /// <summary>
        /// 保存缓存
        /// </summary>
        /// <param name="list">缓存内容</param>
        /// <param name="date">缓存日期</param>
        public virtual void Save(IList<T> list, DateTime date) {

            string cname = getCacheName(date);
            InsertToFilemap(date);
            // FileMode.Create overwrites any earlier file for the same day.
            Stream file = File.Open(cname, FileMode.Create);
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<T>));
                // The list is copied into a List<T> because the serializer was built for that
                // type, and null is passed straight through.
                serializer.WriteObject(file, list == null ? null : new List<T>(list));
            }
            finally
            {
                file.Close();
            }
        
        }

        /// <summary>
        /// 获取缓存数据
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public virtual IList<T> Load(DateTime date)
        {

            try
            {
                string cname = getCacheName(date);
                // A missing file yields null, whereas MemoryCache.Load returns an empty list.
                if (!File.Exists(cname)) return null;
                Stream file = File.Open(cname, FileMode.Open);
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(List<T>));
                    return (IList<T>)serializer.ReadObject(file);
                }
                finally
                {
                    file.Close();
                }
            }
            catch {
                // Any failure while opening or deserializing, including content that does not
                // match List<T>, is reported as null.
                return null;
            }
        }

       
        #region setDirty
        public virtual void setDirty(DateTime dateTime)
        {
            string cname = getCacheName(dateTime);
            lock (fileMap)
            {
                if (fileMap.ContainsKey(cname))
                {
                    States states = null;
                    if (!fileMap.TryGetValue(cname, out states))
                    {
                        return;
                    }
                    // The record is flagged in place and re-added with its Time kept. Only a later
                    // Save clears the flag, through InsertToFilemap. A day with no record is left
                    // untouched.
                    states.Dirty = true;
                    fileMap.Remove(cname);
                    fileMap.Add(cname, states);

                }
            }
        }
        #endregion setDirty

    }//class

    /// <summary>
    /// 缓存硬盘类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class HardDiskCache<T> : AbstractCache<T>
    {
        /// <summary>
        /// This adds nothing, so it uses the base class's file-backed Save, Load, exitCache and
        /// clearCache.
        /// </summary>
        public HardDiskCache()
            : base() { }
    }//HardDiskCache

    /// <summary>
    /// 缓存内存类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class MemoryCache<T> : AbstractCache<T>
    {
        public MemoryCache()
            : base()
        { }

        /// <summary>
        /// Save stores the caller's list reference without copying it, so later changes the caller
        /// makes to that list show up in Load.
        /// </summary>
        Dictionary<string, IList<T>> buffer = new Dictionary<string, IList<T>>();

        /// <summary>
        /// 清除内存缓存
        /// </summary>
        /// <param name="dateTime"></param>
        public override void clearCache(DateTime dateTime)
        {

            // Only the buffered list is removed and the fileMap record stays, so exitCache then
            // fails at the buffer check.
            string cname = getCacheName(dateTime);

            lock (buffer)
            {

                if (buffer.ContainsKey(cname))
                {
                    buffer.Remove(cname);
                }

            }
        }

        /// <summary>
        /// 判断缓存是否存在
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public override bool exitCache(DateTime dateTime)
        {

            string cname = getCacheName(dateTime);

            // Both a fresh record and a buffered list must exist. The two locks are taken one
            // after the other, not nested.
            if (!exitInBuffer(dateTime)) return false;

            lock (buffer)
            {

                if (!buffer.ContainsKey(cname)) return false;
            }
            return true;

        }

        /// <summary>
        /// 加载缓存
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public override IList<T> Load(DateTime date)
        {

            string cname = getCacheName(date);

            IList<T> list;
            lock (buffer)
            {
                if (!buffer.ContainsKey(cname))
                {
                    // A day that was never saved yields an empty list, not null as in the base
                    // Load.
                    return new List<T>();
                }
                if (buffer.TryGetValue(cname, out list))
                {
                    return list;
                }
            }

            return new List<T>();

        }

        /// <summary>
        /// 保存缓存
        /// </summary>
        /// <param name="list"></param>
        /// <param name="date"></param>
        public override void Save(IList<T> list, DateTime date)
        {

            string cname = getCacheName(date);

            // The freshness record is written before the list is buffered, in the same order as
            // the base Save.
            InsertToFilemap(date);

            lock (buffer)
            {

                if (buffer.ContainsKey(cname))
                {
                    buffer.Remove(cname);
                }
                // A null list is stored as it is, so Load can return null for a day that was
                // saved.
                buffer.Add(cname, list);

            }
        }

    }//MemoryCache<T>

}//namespace
