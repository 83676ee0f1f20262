// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Concurrent;

namespace Apewer.Source
{

    /// <summary>Marks a class as the record of a table in a store.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TableAttribute : Attribute
    {

        static ConcurrentDictionary<Type, TableAttribute> _cache = new ConcurrentDictionary<Type, TableAttribute>();

        public TableAttribute(string name = null, string store = null)
        {
            Name = name;
            Store = store;
        }

        /// <summary>Table name; the class name where none is given.</summary>
        public string Name { get; set; }

        /// <summary>Store (database) that holds the table.</summary>
        public string Store { get; set; }

        /// <summary>Every public property is a column, with or without [Column].</summary>
        public bool AllProperties { get; set; }

        /// <summary>The record class.</summary>
        public Type Model { get; private set; }

        public static implicit operator bool(TableAttribute table) => table != null;

        /// <summary>The table of a record class; null where the class has no [Table].</summary>
        public static TableAttribute Parse(Type type, bool useCache = true, bool force = false)
        {
            if (type == null) return null;
            if (useCache && !force && _cache.TryGetValue(type, out var cached)) return cached;
            var found = (TableAttribute)GetCustomAttribute(type, typeof(TableAttribute), false);
            TableAttribute table = null;
            if (found != null || force)
            {
                table = new TableAttribute(found?.Name, found?.Store) { AllProperties = found?.AllProperties ?? true, Model = type };
                if (string.IsNullOrEmpty(table.Name)) table.Name = type.Name;
            }
            if (!force) _cache[type] = table;
            return table;
        }

        public static TableAttribute Parse<T>(bool useCache = true) => Parse(typeof(T), useCache, false);

    }

}
