/*
 * Maps a row of rm_warehouse_log in the rm schema, holding a material code, a number, the creating
 * user, and source and target warehouse and location fields. Every property is NVarChar of length
 * 191, including Number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_warehouse_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_warehouse_log", "rm")]
    public class RWarehouseLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string CreateUser { get; set; }

        /// <summary>
        /// LocationFrom pairs with LocationTo and WarehouseFrom with WarehouseTo, and nothing here
        /// checks that the two sides differ.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string LocationFrom { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationTo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WarehouseFrom { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WarehouseTo { get; set; }
    }
}
