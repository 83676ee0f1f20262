// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;

namespace Apewer.Source
{

    /// <summary>Base of the records: a key column and a flag column (1 for a live row).</summary>
    [Serializable]
    public abstract class Record : IRecord
    {

        /// <summary>A new record has its key at once, also one read from JSON without a key: callers hand it on before the record is saved (a pallet's key to its modules).</summary>
        protected Record() => ResetKey();

        [Column("_key", ColumnType.NVarChar, 191)]
        public virtual string Key { get; set; }

        [Column("_flag", ColumnType.Long)]
        public virtual long Flag { get; set; } = 1;

        /// <summary>Gives the record a new key of 32 characters.</summary>
        public virtual void ResetKey() => Key = Guid.NewGuid().ToString("n");

        /// <summary>True for an instance (callers write "if (!(Record)x)" for a missing record).</summary>
        public static implicit operator bool(Record record) => !ReferenceEquals(record, null);

    }

}
