/*
 * Maps a head row of rm_material_sale: a sale number, a business type, delivery and sale times, an
 * Enable flag and a source string.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sale; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sale", "rm")]
    public class RMMaterialSale : RmRecord
    {
        [Column("business_type", ColumnType.Long)]
        public long BusinessType { get; set; }

        [Column("delivery_time", ColumnType.NVarChar, 191)]
        public long deliveryTime { get; set; }

        /// <summary>
        /// Enable is an int, not a bool, so readers compare it to a number.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Enable { get; set; }

        /// <summary>
        /// The sale times are kept as text, while deliveryTime is a long.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string materialSaleTime { get; set; }

        /// <summary>
        /// RMMaterialSaleDetail has a sale_no column of the same name.
        /// </summary>
        [Column("sale_no", ColumnType.NVarChar, 191)]
        public string saleNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Source { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ncc_sale_time { get; set; }
    }
}
