/*
 * Maps rm_material_type_attribute rows, with all columns as NVarChar 191 text. MaterialTypeName is
 * stored as its own column next to MaterialTypeId rather than looked up here, so this table keeps
 * its own copy of that name.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_type_attribute; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_type_attribute", "rm")]
    public class RMaterialTypeAttribute : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }
    }
}
