/*
 * Maps one row of the pallet_check_pallet table, a name that differs from the class name, so any
 * query written by hand must use the name in the Table attribute.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>托盘报检的明细：报检单中的托盘及其审核结果。</summary>
    [Serializable]
    [Table("pallet_check_pallet", "mes_factory")]
    public class PalletCheckDetail : FactoryRecord
    {

        [Column("check_nbr", ColumnType.NVarChar, 191)]
        public string check_nbr { get; set; }

        [Column("check_nbr_key", ColumnType.NVarChar, 191)]
        public string check_nbr_key { get; set; }

        [Column("pack_pallet", ColumnType.NVarChar, 191)]
        public string pack_pallet { get; set; }

        /// <summary>
        /// audit_status is text here, as it is on PalletCheck.
        /// </summary>
        [Column("audit_status", ColumnType.NVarChar, 191)]
        public string audit_status { get; set; }

        [Column("abnormal_serial_nbr", ColumnType.NVarChar, 191)]
        public string abnormal_serial_nbr { get; set; }

    }

}
