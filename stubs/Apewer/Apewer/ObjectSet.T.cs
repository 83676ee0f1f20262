// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Apewer
{

    /// <summary>A dictionary of T by text; a missing key reads as default(T), so "set[key] += n" counts. As dynamic, its members are its items.</summary>
    public class ObjectSet<T> : DynamicObject
    {

        readonly Dictionary<string, T> _origin;

        public ObjectSet() : this(false, false) { }

        public ObjectSet(bool ignoreCase, bool always = false)
        {
            _origin = new Dictionary<string, T>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public T this[string key]
        {
            get { return key != null && _origin.TryGetValue(key, out var value) ? value : default(T); }
            set { if (key != null) _origin[key] = value; }
        }

        public Dictionary<string, T> Origin() => _origin;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value is T item ? item : (T)System.Convert.ChangeType(value, typeof(T));
            return true;
        }

        /// <summary>A copy of the items with each value converted to TValue.</summary>
        public Dictionary<string, TValue> Origin<TValue>()
        {
            var result = new Dictionary<string, TValue>(_origin.Comparer);
            foreach (var item in _origin) result[item.Key] = item.Value is TValue v ? v : (TValue)System.Convert.ChangeType(item.Value, typeof(TValue));
            return result;
        }

    }

}
