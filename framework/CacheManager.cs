#region Using
using System;
using System.Collections.Generic;
#endregion

namespace Welbeza.Framework
{
    /// <summary>
    /// The process-wide cache of the product. Keys are case-insensitive (callers test IsCached(Key.ToUpper())
    /// after AddCacheItem(Key)). The licence entries MOMFDN and MOMSDM are filled at first use from
    /// LicenseInformation, which refuses every licence.
    /// </summary>
    public class CacheManager
    {
        #region Declarations
        private static readonly Dictionary<string, object> m_Items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        #endregion

        static CacheManager()
        {
            m_Items["MOMFDN"] = new LicenseInformation("MOMFDN");
            m_Items["MOMSDM"] = new LicenseInformation("MOMSDM");
        }

        #region Methods
        public static bool IsCached(string Key)
        {
            lock (m_Items)
            {
                return m_Items.ContainsKey(Key);
            }
        }

        public static void AddCacheItem(string Key, object Item)
        {
            lock (m_Items)
            {
                m_Items[Key] = Item;
            }
        }

        /// <summary>The cached item; null when none is cached under Key.</summary>
        public static object GetCacheItem(string Key)
        {
            object objItem = null;
            lock (m_Items)
            {
                m_Items.TryGetValue(Key, out objItem);
            }
            return objItem;
        }

        public static void RemoveCacheItem(string Key)
        {
            lock (m_Items)
            {
                m_Items.Remove(Key);
            }
        }
        #endregion
    }
}
