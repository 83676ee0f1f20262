// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Apewer
{

    /// <summary>Collection helpers; a null collection counts as empty.</summary>
    public static class CollectionUtility
    {

        public static T[] FindAll<T>(IEnumerable<T> items, Func<T, bool> filter)
        {
            if (items == null) return new T[0];
            return filter == null ? items.ToArray() : items.Where(filter).ToArray();
        }

        /// <summary>The first item that the filter takes, or default(T).</summary>
        public static T Find<T>(IEnumerable<T> items, Func<T, bool> filter)
        {
            if (items == null || filter == null) return default(T);
            foreach (var item in items) if (filter(item)) return item;
            return default(T);
        }

        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            if (items == null || action == null) return;
            foreach (var item in items.ToArray()) action(item);
        }

        public static bool In<T>(T value, params T[] values)
        {
            if (values == null) return false;
            foreach (var item in values) if (Equals(item, value)) return true;
            return false;
        }

        public static TOut[] Map<TIn, TOut>(IEnumerable<TIn> items, Func<TIn, TOut> map)
        {
            if (items == null || map == null) return new TOut[0];
            return items.Select(map).ToArray();
        }

    }

}
