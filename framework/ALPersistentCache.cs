using System.Collections.Generic;

namespace Welbeza
{
    /// <summary>Values cached for the life of the process per tenant, session and key.</summary>
    public static class ALPersistentCache
    {
        private static readonly Dictionary<string, string> m_Items = new Dictionary<string, string>();

        private static string Key(string TenantName, string SessionID, string Key)
        {
            return TenantName + "\u0001" + SessionID + "\u0001" + Key;
        }

        /// <summary>The cached value, or null when nothing is cached under the key.</summary>
        public static string Get(string TenantName, string SessionID, string CacheKey)
        {
            string str_Value;
            lock (m_Items)
            {
                return m_Items.TryGetValue(Key(TenantName, SessionID, CacheKey), out str_Value) ? str_Value : null;
            }
        }

        /// <summary>Caches the value under the key (replacing an earlier one).</summary>
        public static void Add(string TenantName, string SessionID, string CacheKey, string Value)
        {
            lock (m_Items)
            {
                m_Items[Key(TenantName, SessionID, CacheKey)] = Value;
            }
        }

        /// <summary>Drops the cached value.</summary>
        public static void Remove(string TenantName, string SessionID, string CacheKey)
        {
            lock (m_Items)
            {
                m_Items.Remove(Key(TenantName, SessionID, CacheKey));
            }
        }
    }
}
