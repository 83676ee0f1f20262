using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>Base of the finished-goods records (store "wh"): _profile names the factory, old_id the row migrated from the old system.</summary>
    [Serializable]
    public abstract class WhRecord : OneRecordStamp
    {
        [Column("_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("old_id", ColumnType.Long)]
        public long OldID { get; set; }

        public static implicit operator bool(WhRecord record) => record != null;
    }
}
