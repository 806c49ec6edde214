/*
 * A process-wide store that keys every entry by two strings. AutoCache builds a value once and
 * then returns the stored copy. Titles and cookie collections have their own getters and setters
 * on top of the same dictionary. Setting cookies also mirrors them into Cookies.Items.
 */
using System;
using System.Collections.Generic;

namespace Bbs
{
    static class Cache
    {
        /// <summary>
        /// Shared by all callers. Entries are never removed.
        /// </summary>
        static Dictionary<string, object> _cache = new Dictionary<string, object>();

        public static T AutoCache<T>(Type type, string key2, Func<T> createCache)
        {
            return Cache.AutoCache(type.ToString(), key2, createCache);
        }

        public static T AutoCache<T>(string key1, string key2, Func<T> createCache)
        {
            var key = CreateKey(key1, key2);
            // On a hit, createCache is not called. A stored null is also a hit, so a factory that
            // returned null is not retried. Reusing one key with a different T throws
            // InvalidCastException at the cast.
            if (_cache.ContainsKey(key))
            {
                return (T)_cache[key];
            }

            // The first result stored under a key wins for the rest of the process.
            _cache[key] = createCache();

            return (T)_cache[key];
        }

        public static void SetTitle(string key1, string value)
        {
            _cache[CreateKey(key1, "Title")] = value;
        }

        public static string GetTitle(string key1)
        {
            var key = CreateKey(key1, "Title");
            if (_cache.ContainsKey(key))
            {
                return (string)_cache[key];
            }

            return "";
        }

        public static void SetCookies(string key1, System.Net.CookieCollection value)
        {
            _cache[CreateKey(key1, "Cookies")] = value;
            // Cookies skips this mirror step while its Items setter is replaying stored cookies
            // into this cache.
            Cookies.AddCookies(key1, value);
        }

        public static System.Net.CookieCollection GetCookies(string key1)
        {
            var key = CreateKey(key1, "Cookies");
            if (_cache.ContainsKey(key))
            {
                return (System.Net.CookieCollection)_cache[key];
            }

            return null;
        }

        static string CreateKey(string key1, string key2)
        {
            // For example, key1 "abc" and key2 "Title" give "___abc___Title".
            return "___{0}___{1}".Fmt(key1, key2);
        }
    }
}
