using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_check_rules; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_check_rules", "rm")]
    public class RCheckRules : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string MaterialTypeId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RuleName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string RuleType { get; set; }

        [Column(ColumnType.Integer)]
        public int Id { get; set; }
    }
}
