/*
 * Maps one wh_combine row onto properties tied to columns: a container key, a pallet key, a SubID,
 * and a user key and nick plus a deleter key. The columns are named explicitly in snake_case
 * wherever they differ from the property names.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_combine; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_combine", "wh")]
    public class WhCombine : WhRecord
    {
        [Column("container_key", ColumnType.NVarChar, 191)]
        public string ContainerKey { get; set; }

        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        [Column(ColumnType.Long)]
        public long SubID { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        [Column("user_nick", ColumnType.NVarChar, 191)]
        public string UserNick { get; set; }

        [Column("deleter_key", ColumnType.NVarChar, 191)]
        public string DeleterKey { get; set; }
    }
}
