/*
 * Declares a table under the wh argument and derives from WhRecord, unlike the other record types
 * here, which use rm and RmRecord. Every property is text of length 191 except type, which is an
 * integer.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_stock_return_record; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_stock_return_record", "wh")]
    public class StockReturnRecord : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string create_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_pallet { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string re_warehouse_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string re_warehouse_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        /// <summary>
        /// type is an integer here, whereas StockReturn keeps its type as text, so moving a value
        /// between them needs a conversion such as int.Parse("2").
        /// </summary>
        [Column(ColumnType.Integer)]
        public int type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receiving_person_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receiving_person_name { get; set; }
    }
}
