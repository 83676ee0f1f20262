using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>Row of wh_model_log: what was done to which record (model, action, head), as the reports read it.</summary>
    [Table("wh_model_log", "wh")]
    public class WhModelLog : WhRecord
    {
        [Column("_model", ColumnType.NVarChar, 191)]
        public string Model { get; set; }

        [Column("_action", ColumnType.NVarChar, 191)]
        public string Action { get; set; }

        [Column("_head", ColumnType.NVarChar, 191)]
        public string Head { get; set; }

        [Column("_headkey", ColumnType.NVarChar, 191)]
        public string HeadKey { get; set; }

        [Column("_status", ColumnType.Long)]
        public long Status { get; set; }

        [Column("_value", ColumnType.Text)]
        public string Value { get; set; }

        [Column("_user", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }
    }
}
