/*
 * Maps rows of the FMM_Equipment table to objects holding an equipment code and a name, both as
 * NVarChar191 text columns.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.GalvevexSCADA.Zenvavia
{
    /// <summary>
    /// SCADA 的设备（FMM_Equipment 表）。
    /// </summary>
    [Serializable]
    [Table("FMM_Equipment")]
    public class FMM_Equipment
    {
        [Column(ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Name { get; set; }
    }
}
