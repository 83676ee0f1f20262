// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Apewer.Source
{

    /// <summary>The table of a record class and its columns.</summary>
    public sealed class TableStructure
    {

        static ConcurrentDictionary<Type, TableStructure> _cache = new ConcurrentDictionary<Type, TableStructure>();

        public TableAttribute Table { get; private set; }

        public string TableName => Table?.Name;

        public Type Model { get; private set; }

        public ColumnAttribute[] Columns { get; private set; }

        /// <summary>Columns that get an index of their own (none is declared by the records).</summary>
        public ColumnAttribute[] Indexes { get; private set; } = new ColumnAttribute[0];

        /// <summary>The primary key column, if any.</summary>
        public ColumnAttribute PrimaryKey { get; private set; }

        public static implicit operator bool(TableStructure structure) => structure != null;

        /// <summary>Null where the class has no [Table].</summary>
        public static TableStructure Parse(Type model, bool useCache = true, bool force = false)
        {
            if (model == null) return null;
            if (useCache && !force && _cache.TryGetValue(model, out var cached)) return cached;
            var table = TableAttribute.Parse(model, useCache, force);
            TableStructure structure = null;
            if (table != null)
            {
                structure = new TableStructure { Table = table, Model = model, Columns = ParseColumns(model, table.AllProperties) };
                foreach (var column in structure.Columns) if (column.PrimaryKey) { structure.PrimaryKey = column; break; }
                // A record marked IRecordPrimaryKey has its key column as the primary key.
                if (structure.PrimaryKey == null && typeof(IRecordPrimaryKey).IsAssignableFrom(model))
                {
                    structure.PrimaryKey = Array.Find(structure.Columns, x => x.Property.Name == "Key");
                    if (structure.PrimaryKey != null) structure.PrimaryKey.PrimaryKey = true;
                }
            }
            if (!force) _cache[model] = structure;
            return structure;
        }

        public static TableStructure Parse<T>(bool useCache = true, bool force = false) => Parse(typeof(T), useCache, force);

        /// <summary>The columns of a class: properties with [Column], or every public property where all count.</summary>
        internal static ColumnAttribute[] ParseColumns(Type model, bool allProperties)
        {
            var list = new List<ColumnAttribute>();
            // A property hidden with "new" or overridden is taken from the most derived class,
            // at the place where the base class first declares it (key and flag first).
            var types = new List<Type>();
            for (var t = model; t != null && t != typeof(object); t = t.BaseType) types.Add(t);
            var winners = new Dictionary<string, PropertyInfo>();
            foreach (var t in types)
            {
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length > 0) continue;
                    if (!winners.ContainsKey(p.Name)) winners[p.Name] = p;
                }
            }
            types.Reverse();
            var props = new List<PropertyInfo>();
            var seen = new HashSet<string>();
            foreach (var t in types)
            {
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length > 0) continue;
                    if (seen.Add(p.Name)) props.Add(winners[p.Name]);
                }
            }
            foreach (var p in props)
            {
                if (!p.CanRead || !p.CanWrite) continue;
                var found = (ColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ColumnAttribute), true);
                if (found == null && !allProperties) continue;
                var column = new ColumnAttribute(found?.Field, found?.Type ?? ColumnType.NVarChar, found?.Length ?? 191)
                {
                    Property = p,
                    Declared = found != null,
                    PrimaryKey = Attribute.IsDefined(p, typeof(PrimaryKeyAttribute), true),
                    Incremental = Attribute.IsDefined(p, typeof(IncrementalAttribute), true),
                };
                if (string.IsNullOrEmpty(column.Field)) column.Field = p.Name;
                if (list.Exists(x => string.Equals(x.Field, column.Field, StringComparison.OrdinalIgnoreCase))) continue;
                list.Add(column);
            }
            return list.ToArray();
        }

    }

}
