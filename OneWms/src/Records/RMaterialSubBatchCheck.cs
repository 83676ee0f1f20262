/*
 * Maps rm_material_sub_batch_check rows, each holding RuleName, RuleValue, SubBatchId, SubNumber
 * and CheckId as NVarChar 191 text. Rule values of any kind are therefore stored and compared as
 * strings.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_material_sub_batch_check; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_material_sub_batch_check", "rm")]
    public class RMaterialSubBatchCheck : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string RuleName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RuleValue { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubBatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SubNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CheckId { get; set; }
    }
}
