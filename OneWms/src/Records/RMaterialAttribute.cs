/*
 * Maps one row of rm_material_attribute, pairing a material id with an attribute id, the attribute
 * value and its value code. Each is an NVarChar(191) column.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_attribute; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_attribute", "rm")]
    public class RMaterialAttribute : RmRecord
    {
        /// <summary>
        /// Text longer than 191 characters does not fit this column.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string AttributeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AttrValue { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string AttrValueCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialId { get; set; }
    }
}
