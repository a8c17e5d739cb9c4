/*
 * Maps numeric cookies to instances held through weak references, so a cookie can be turned back
 * into its object without the tracker keeping that object alive. As a static generic class, each
 * type T gets its own dictionary and counter. Add issues a cookie, Lookup resolves it and Remove
 * drops it, with every dictionary access done under a lock on the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.SpatialAnchors
{
    internal static class CookieTracker<T>
        where T : class, ICookie
    {
        private static Dictionary<ulong, WeakReference<T>> tracked = new Dictionary<ulong, WeakReference<T>>();

        private static ulong lastCookie = 0;

        internal static void Add(T instance)
        {
            lock (CookieTracker<T>.tracked)
            {
                // Pre-increment from zero makes the first cookie 1, so zero is never issued.
                instance.Cookie = ++CookieTracker<T>.lastCookie;
                CookieTracker<T>.tracked[instance.Cookie] = new WeakReference<T>(instance);
            }
        }

        internal static T Lookup(ulong cookie)
        {
            T instance;

            bool gotReference;

            WeakReference<T> weakReference;

            lock (CookieTracker<T>.tracked)
            {
                gotReference = CookieTracker<T>.tracked.TryGetValue(cookie, out weakReference);
            }

            if (!gotReference)
            {
                return default(T);
            }

            // Done outside the lock; if the target was collected, the stale entry is removed and
            // null is returned.
            gotReference = weakReference.TryGetTarget(out instance);

            if (!gotReference)
            {
                lock (CookieTracker<T>.tracked)
                {
                    CookieTracker<T>.tracked.Remove(cookie);
                }
            }

            return instance;
        }

        internal static void Remove(T instance)
        {
            lock (CookieTracker<T>.tracked)
            {
                CookieTracker<T>.tracked.Remove(instance.Cookie);
            }
        }
    }
}
