/*
 * Maps batch rows in mes_factory: a parent batch code linked to a work order and to the material's
 * code, type and unit, with its own id and stamp.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>母批：MES 中工单的原材料母批。</summary>
    [Serializable]
    [Table("batch", "mes_factory")]
    public class Batch : FactoryRecord
    {

        /// <summary>
        /// A column of its own, separate from the key inherited through FactoryRecord.
        /// </summary>
        [Column("id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        [Column("code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("workorder", ColumnType.NVarChar, 191)]
        public string Workorder { get; set; }

        [Column("mat_code", ColumnType.NVarChar, 191)]
        public string MatCode { get; set; }

        [Column("mat_type", ColumnType.NVarChar, 191)]
        public string MatType { get; set; }

        [Column("mat_unit", ColumnType.NVarChar, 191)]
        public string MatUnit { get; set; }

    }

}
