// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

using Apewer;

// Apewer declares its extension methods in one class named Extensions in the global namespace,
// which callers name as Extensions.X and through `using static Extensions`.


    /// <summary>Extension methods on arrays and other collections; a null collection counts as empty.</summary>
    public static partial class Extensions
    {

        public static bool IsEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static bool NotEmpty<T>(this IEnumerable<T> items) => items != null && items.Any();

        public static bool IsEmpty<T>(this T[] items) => items == null || items.Length == 0;

        public static bool NotEmpty<T>(this T[] items) => items != null && items.Length > 0;

        public static bool IsEmpty<T>(this List<T> items) => items == null || items.Count == 0;

        public static bool NotEmpty<T>(this List<T> items) => items != null && items.Count > 0;

        public static TOut[] Map<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> map) => CollectionUtility.Map(items, map);

        public static T[] FindAll<T>(this IEnumerable<T> items, Func<T, bool> filter) => CollectionUtility.FindAll(items, filter);

        public static T Find<T>(this IEnumerable<T> items, Func<T, bool> filter) => CollectionUtility.Find(items, filter);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) => CollectionUtility.ForEach(items, action);

        /// <summary>Calls the action with the items in groups of at most limit items.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, int limit, Action<T[]> action)
        {
            if (items == null || action == null) return;
            var all = items.ToArray();
            if (limit < 1) limit = all.Length < 1 ? 1 : all.Length;
            for (var i = 0; i < all.Length; i += limit) action(all.Skip(i).Take(limit).ToArray());
        }

        public static bool In<T>(this T value, params T[] values) => CollectionUtility.In(value, values);

        /// <summary>The first item, or the given value when there is none.</summary>
        public static T First<T>(this T[] items, T defaultValue = default) => items != null && items.Length > 0 ? items[0] : defaultValue;

        /// <summary>The first item, or the given value when there is none.</summary>
        public static T First<T>(this List<T> items, T defaultValue = default) => items != null && items.Count > 0 ? items[0] : defaultValue;

        /// <summary>The first item, or the given value when there is none.</summary>
        public static T First<T>(this IEnumerable<T> items, T defaultValue)
        {
            if (items != null) foreach (var item in items) return item;
            return defaultValue;
        }

        /// <summary>The last item, or the given value when there is none.</summary>
        public static T Last<T>(this IEnumerable<T> items, T defaultValue)
        {
            var last = defaultValue;
            if (items != null) foreach (var item in items) last = item;
            return last;
        }

        /// <summary>Sorts the array or list in place, in ascending order (of the key, when given), and returns it.</summary>
        public static T[] Ascend<T>(this T[] items) => Sort(items, items?.OrderBy(x => x));

        public static T[] Ascend<T, TKey>(this T[] items, Func<T, TKey> key) => Sort(items, items?.OrderBy(key));

        public static List<T> Ascend<T>(this List<T> items) => Sort(items, items?.OrderBy(x => x));

        public static List<T> Ascend<T, TKey>(this List<T> items, Func<T, TKey> key) => Sort(items, items?.OrderBy(key));

        /// <summary>Sorts the array or list in place, in descending order (of the key, when given), and returns it.</summary>
        public static T[] Descend<T>(this T[] items) => Sort(items, items?.OrderByDescending(x => x));

        public static T[] Descend<T, TKey>(this T[] items, Func<T, TKey> key) => Sort(items, items?.OrderByDescending(key));

        public static List<T> Descend<T>(this List<T> items) => Sort(items, items?.OrderByDescending(x => x));

        public static List<T> Descend<T, TKey>(this List<T> items, Func<T, TKey> key) => Sort(items, items?.OrderByDescending(key));

        /// <summary>Writes the items back in the order given (a stable sort: equal keys keep their order).</summary>
        static TList Sort<TList, T>(TList items, IEnumerable<T> order) where TList : IList<T>
        {
            if (items == null) return items;
            var sorted = order.ToArray();
            for (var i = 0; i < sorted.Length; i++) items[i] = sorted[i];
            return items;
        }

        /// <summary>The distinct items of the array, as an array, in their first order.</summary>
        public static T[] Distinct<T>(this T[] items) => items == null ? new T[0] : Enumerable.Distinct(items).ToArray();

        public static int Count<T>(this T[] items) => items == null ? 0 : items.Length;

        /// <summary>The items by key; a key that repeats keeps its first item.</summary>
        public static Dictionary<TKey, T> ToDictionary<T, TKey>(this T[] items, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, T>();
            if (items != null) foreach (var item in items) result.TryAdd(key(item), item);
            return result;
        }

        /// <summary>A new array with the item added at the end.</summary>
        public static T[] Push<T>(this T[] items, T item)
        {
            var list = items == null ? new List<T>() : new List<T>(items);
            list.Add(item);
            return list.ToArray();
        }

        /// <summary>The items grouped by key, each group as an array in the first order.</summary>
        public static Dictionary<TKey, T[]> Group<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, T[]>();
            if (items == null || key == null) return result;
            foreach (var g in items.GroupBy(key)) if (g.Key != null) result[g.Key] = g.ToArray();
            return result;
        }

        /// <summary>The items grouped by key, each group as a list in the first order.</summary>
        public static Dictionary<TKey, List<T>> GroupList<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, List<T>>();
            if (items == null || key == null) return result;
            foreach (var g in items.GroupBy(key)) if (g.Key != null) result[g.Key] = g.ToList();
            return result;
        }

        /// <summary>The items as a new list; with distinct, each item once.</summary>
        public static List<T> List<T>(this IEnumerable<T> items, bool distinct = false)
        {
            if (items == null) return new List<T>();
            return distinct ? items.Distinct().ToList() : items.ToList();
        }

        /// <summary>Adds several items to the list.</summary>
        public static void Add<T>(this List<T> list, params T[] items) { if (items != null) list.AddRange(items); }

        /// <summary>The items as an array, or null when there are none.</summary>
        public static T[] ToArrayOrNull<T>(this IEnumerable<T> items)
        {
            if (items == null) return null;
            var array = items.ToArray();
            return array.Length == 0 ? null : array;
        }

        /// <summary>The Json array of the items.</summary>
        public static Json From<T>(this IEnumerable<T> items) => Apewer.Json.From(items == null ? new T[0] : items.ToArray());

        /// <summary>The Json text of the items.</summary>
        public static string ToJsonText<T>(this IEnumerable<T> items) => From(items).ToString();

    }
