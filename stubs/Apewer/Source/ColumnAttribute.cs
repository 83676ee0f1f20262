// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Reflection;

namespace Apewer.Source
{

    /// <summary>Maps a property to a column.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ColumnAttribute : Attribute
    {

        public ColumnAttribute(string field = null, ColumnType type = ColumnType.NVarChar, int length = 191)
        {
            Field = field;
            Type = type;
            Length = length;
        }

        public ColumnAttribute(ColumnType type, int length = 191) : this(null, type, length) { }

        /// <summary>Column name; the property name where none is given.</summary>
        public string Field { get; set; }

        public ColumnType Type { get; set; }

        public int Length { get; set; }

        /// <summary>The property the column is read from and written to.</summary>
        public PropertyInfo Property { get; internal set; }

        /// <summary>The column is the primary key.</summary>
        public bool PrimaryKey { get; internal set; }

        /// <summary>The column counts up by itself.</summary>
        public bool Incremental { get; internal set; }

        /// <summary>The type was declared on the property (not taken from the property type).</summary>
        internal bool Declared { get; set; }

    }

}
