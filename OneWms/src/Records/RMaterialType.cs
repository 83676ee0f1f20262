/*
 * Maps rm_material_type rows. Every column is NVarChar 191 text, including ParentId, IsType and
 * ValidPeriod, so any numeric or date reading of them needs a parse in the calling code.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_type; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_type", "rm")]
    public class RMaterialType : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ParentId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string IsType { get; set; }

        /// <summary>
        /// Status is text here, while RMaterialProcessLog declares its Status as an integer.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ValidPeriod { get; set; }
    }
}
