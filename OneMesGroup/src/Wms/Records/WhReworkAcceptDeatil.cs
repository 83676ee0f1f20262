using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_rework_accept_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_rework_accept_detail", "wh")]
    public class WhReworkAcceptDeatil : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }
    }
}
