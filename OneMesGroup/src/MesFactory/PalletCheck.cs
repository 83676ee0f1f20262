/*
 * Maps one pallet_check row in mes_factory; its check_nbr column has the same name as the
 * check_nbr column that PalletCheckDetail repeats on each of its rows.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>托盘报检：报检单号、申请人、创建时间和审核结果。</summary>
    [Serializable]
    [Table("pallet_check", "mes_factory")]
    public class PalletCheck : FactoryRecord
    {

        [Column("check_nbr", ColumnType.NVarChar, 191)]
        public string check_nbr { get; set; }

        [Column("applicant", ColumnType.NVarChar, 191)]
        public string applicant { get; set; }

        /// <summary>
        /// create_time and audit_time are Long columns rather than DateTime, so any conversion to a
        /// time happens outside this class.
        /// </summary>
        [Column("create_time", ColumnType.Long)]
        public long create_time { get; set; }

        [Column("audit_status", ColumnType.NVarChar, 191)]
        public string audit_status { get; set; }

        [Column("checker", ColumnType.NVarChar, 191)]
        public string checker { get; set; }

        [Column("audit_time", ColumnType.Long)]
        public long audit_time { get; set; }

    }

}
