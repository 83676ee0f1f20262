// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Runtime.Serialization;

namespace Apewer.Source
{

    /// <summary>Base of the records: a key column and a flag column (1 for a live row).</summary>
    [Serializable]
    public abstract class Record : IRecord
    {

        /// <summary>A new record has its key at once: callers hand it on before the record is saved (a header's key to its details).</summary>
        protected Record() => ResetKey();

        [Column("_key", ColumnType.NVarChar, 191)]
        public virtual string Key { get; set; }

        [Column("_flag", ColumnType.Long)]
        public virtual long Flag { get; set; } = 1;

        /// <summary>Gives the record a new key of 32 characters.</summary>
        public virtual void ResetKey() => Key = Guid.NewGuid().ToString("n");

        /// <summary>A record read from JSON has the key its text gives: callers take one without a key for a new record.</summary>
        [OnDeserializing]
        void Deserializing(StreamingContext context) => Key = null;

        /// <summary>True for an instance (callers write "if (!(Record)x)" for a missing record).</summary>
        public static implicit operator bool(Record record) => !ReferenceEquals(record, null);

    }

}
