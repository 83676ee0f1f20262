using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>Base of the raw-material records (store "rm"): rm_profile names the factory that owns the row.</summary>
    [Serializable]
    public abstract class RmRecord : OneRecordStamp
    {
        [Column("rm_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        public static implicit operator bool(RmRecord record) => record != null;
    }
}
