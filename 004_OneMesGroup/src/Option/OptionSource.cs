using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Option
{

    [Table("option_source", "mes_group")]
    public class OptionSource : RecordBase
    {
        [Column("Code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("Description", ColumnType.NVarChar, 191)]
        public string Description { get; set; }

        [Column("Enabled", ColumnType.Long)]
        public int Enabled { get; set; }

        [Column("GroupCode", ColumnType.NVarChar, 191)]
        public string GroupCode { get; set; }

        [Column("OrgCode", ColumnType.NVarChar, 191)]
        public string OrgCode { get; set; }

        [Column("PkDefdoc", ColumnType.NVarChar, 191)]
        public string PkDefdoc { get; set; }

        public static implicit operator bool(OptionSource record) => record != null;
    }

}
