/*
 * Holds cookie lists per key, in a shape that can be saved and restored. It stays in step with
 * Cache: Cache.SetCookies calls AddCookies, and assigning Items pushes every list back into Cache.
 */
using System.Collections.Generic;
using System.Net;

namespace Bbs
{
    public static class Cookies
    {
        static bool _isAdd = false;
        public static Dictionary<string, List<Cookie>> _items = new Dictionary<string, List<Cookie>>();

        public static Dictionary<string, List<Cookie>> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // Assigning null is ignored and keeps the current dictionary.
                if (value != null)
                {
                    _items = value;

                    // Cache.SetCookies below calls back into AddCookies. This flag makes that call
                    // do nothing, so _items is not rewritten while the foreach is still
                    // enumerating it, which would otherwise throw InvalidOperationException.
                    _isAdd = true;

                    foreach (var keyValue in _items)
                    {
                        var collection = new CookieCollection();
                        foreach (Cookie cc in keyValue.Value)
                        {
                            collection.Add(cc);
                        }

                        Cache.SetCookies(keyValue.Key, collection);
                    }

                    _isAdd = false;
                }
            }
        }

        public static void AddCookies(string key, CookieCollection cc)
        {
            if (_isAdd == false)
            {
                // Replaces any earlier list for the key with a fresh copy of the collection's
                // cookies.
                _items[key] = new List<Cookie>();
                foreach (Cookie c in cc)
                {
                    _items[key].Add(c);
                }
            }
        }
    }
}
