/*
 * Maps rows of defect_process in mes_factory: a process code and description where defects are
 * logged, with an enabled flag, per Profile.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>不良站点：登记不良的工序。</summary>
    [Serializable]
    [Table("defect_process", "mes_factory")]
    public class DefectProcess : FactoryRecord
    {

        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }

        [Column("process_code", ColumnType.NVarChar, 191)]
        public string ProcessCode { get; set; }

        [Column("process_desc", ColumnType.NVarChar, 191)]
        public string ProcessDesc { get; set; }

    }

}
