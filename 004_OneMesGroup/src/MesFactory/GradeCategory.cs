using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesFactory
{

    [Table("gradecategory", "mes_group")]
    public class GradeCategory : RecordBase
    {
        [Column("Name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        public static implicit operator bool(GradeCategory record) => record != null;
    }

}
