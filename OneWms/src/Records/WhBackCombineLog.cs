using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_back_combine_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_back_combine_log", "wh")]
    public class WhBackCombineLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string container { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }
    }
}
