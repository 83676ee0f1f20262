using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_suppliers; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_suppliers", "rm")]
    public class RmSuppliers : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Contact { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ContactAddress { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Debt { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string InnerCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("oa_id", ColumnType.NVarChar, 191)]
        public string OAId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Telephone { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TypeName { get; set; }
    }
}
