/*
 * Declares a supplier record for the oasupplier table with country, region, status, supplier code,
 * name, type and an oa_id.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("oasupplier", "mes_group")]
    public class OASupplier : RecordBase
    {
        [Column("Country", ColumnType.NVarChar, 191)]
        public string Country { get; set; }

        [Column("oa_id", ColumnType.NVarChar, 191)]
        public string oa_id { get; set; }

        [Column("Region", ColumnType.NVarChar, 191)]
        public string Region { get; set; }

        [Column("Status", ColumnType.Long)]
        public int Status { get; set; }

        /// <summary>
        /// SupplierCode maps to the column nccpk, so queries written against the table must use
        /// nccpk rather than the property name.
        /// </summary>
        [Column("nccpk", ColumnType.NVarChar, 191)]
        public string SupplierCode { get; set; }

        [Column("SupplierName", ColumnType.NVarChar, 191)]
        public string SupplierName { get; set; }

        [Column("SupplierType", ColumnType.NVarChar, 191)]
        public string SupplierType { get; set; }

        public static implicit operator bool(OASupplier record) => record != null;
    }

}
