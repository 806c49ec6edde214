/*
 * Memoizes values in one static dictionary shared by the whole process. A pair of keys is joined
 * into a single string. On the first request for a key, the factory runs once and its result is
 * stored. Later requests return the stored object cast to T. A Type key uses its ToString text.
 */
using System.Collections.Generic;
using System;

namespace NicoHeehaw.Framework {
    public class Cache {
        private static Dictionary<string, object> _cache = new Dictionary<string, object>();

        public static T AutoCache<T>(Type key1, string key2, Func<T> createCache)
        { return AutoCache(key1.ToString(), key2, createCache); }

        public static T AutoCache<T>(string key1, string key2, Func<T> createCache) {
            string key = CreateKey(key1, key2);

            if(_cache.ContainsKey(key)) {
                return (T)_cache[key];
            }

            _cache[key] = createCache();

            return (T)_cache[key];
        }

        private static string CreateKey(string key1, string key2) {
            // For example, key1 "A" and key2 "b" give "___A___b".
            return "___{0}___{1}".Fmt(key1, key2);
        }
    }
}
