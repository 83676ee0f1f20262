// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;

namespace Apewer
{

    /// <summary>Collects items and exports them as an array.</summary>
    public class ArrayBuilder<T>
    {

        readonly List<T> _items;

        public ArrayBuilder(int capacity = 0) { _items = new List<T>(capacity > 0 ? capacity : 0); }

        public int Count => _items.Count;

        public void Add(T item) => _items.Add(item);

        public void Add(T[] items) { if (items != null) _items.AddRange(items); }

        public void Add(IEnumerable<T> items) { if (items != null) _items.AddRange(items); }

        public bool Contains(object item) => item is T t ? _items.Contains(t) : (item == null && _items.Contains(default(T)));

        /// <summary>The items as an array; with clear, the builder is emptied.</summary>
        public T[] Export(bool clear = false)
        {
            var array = _items.ToArray();
            if (clear) _items.Clear();
            return array;
        }

        public static explicit operator T[](ArrayBuilder<T> builder) => builder == null ? null : builder.Export(false);

        /// <summary>Removes and returns the last item, or the given value when there is none.</summary>
        public T Pop(T defaultValue = default(T))
        {
            if (_items.Count < 1) return defaultValue;
            var last = _items[_items.Count - 1];
            _items.RemoveAt(_items.Count - 1);
            return last;
        }

    }

}
