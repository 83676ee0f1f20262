/*
 * Maps a row of wh.pallets_devan, one devanning record. It holds an old and a new pallet, each by
 * number and key, all new pallets as text, the operator by key and name, and the profile. It
 * derives from RecordBase, not WhRecord.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>托盘拆箱记录：旧托盘与拆出的新托盘。</summary>
    [Table("pallets_devan", "wh")]
    public class pallets_devan : RecordBase
    {
        [Column(ColumnType.NVarChar, 191)]
        public string _profile { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string new_pallet { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string new_pallet_key { get; set; }

        /// <summary>
        /// new_pallets_info is a Text column, the only one here not capped at 191.
        /// </summary>
        [Column(ColumnType.Text)]
        public string new_pallets_info { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string old_pallet { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string old_pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }
    }
}
