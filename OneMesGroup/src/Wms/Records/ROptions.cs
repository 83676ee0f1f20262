/*
 * Maps one rm_options row onto properties tied to columns: a Code with its Type text, ncc_code,
 * remark, status and creator. Only CreateUserId has an initializer, so a new instance starts with
 * it empty while the other strings are null. RmRecord adds rm_profile and a bool conversion.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_options; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_options", "rm")]
    public class ROptions : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        /// <summary>创建人的主键；InitWms 写入的默认选项没有创建人，为空文本。</summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserId { get; set; } = "";

        [Column(ColumnType.NVarChar, 191)]
        public string ncc_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }
    }
}
