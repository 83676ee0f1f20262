/*
 * Maps rows of orderinventoryquantitydetail (mes_group) onto a record that holds the text columns
 * sale_order, workorder, materialCode, castunitid, cunitid and vchangerate alongside two
 * quantities. nassistnum is a double and nnum is an int. An implicit bool conversion gives a
 * one-step null check.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("orderinventoryquantitydetail", "mes_group")]
    public class OrderInventoryQuantityDetail : RecordBase
    {
        [Column("castunitid", ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column("cunitid", ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column("materialCode", ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column("nassistnum", ColumnType.NVarChar, 191)]
        public double nassistnum { get; set; }

        /// <summary>
        /// nnum is an int here even though the column type is Long, so the property can only carry
        /// values from -2,147,483,648 to 2,147,483,647.
        /// </summary>
        [Column("nnum", ColumnType.Long)]
        public int nnum { get; set; }

        [Column("sale_order", ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column("vchangerate", ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column("workorder", ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        /// <summary>
        /// Lets `if (detail)` stand in for `detail != null` after a lookup.
        /// </summary>
        public static implicit operator bool(OrderInventoryQuantityDetail record) => record != null;
    }

}
