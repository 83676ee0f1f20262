/*
 * Maps rows of palletserial (mes_group) onto a record. It holds the text columns PalletNbr,
 * PrdCode, WoCode and Profile, the grade columns CurrentGrade, FinalGrade and PowerGrade,
 * ModColor, and an integer qty. Every property uses its own name as the column name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("palletserial", "mes_group")]
    public class PalletSerial : RecordBase
    {
        [Column("CurrentGrade", ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        [Column("FinalGrade", ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        [Column("ModColor", ColumnType.NVarChar, 191)]
        public string ModColor { get; set; }

        [Column("PalletNbr", ColumnType.NVarChar, 191)]
        public string PalletNbr { get; set; }

        [Column("PowerGrade", ColumnType.NVarChar, 191)]
        public string PowerGrade { get; set; }

        [Column("PrdCode", ColumnType.NVarChar, 191)]
        public string PrdCode { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        /// <summary>
        /// qty is an int bound to a Long column, so stored values must fit in 32 bits to be read
        /// back unchanged.
        /// </summary>
        [Column("qty", ColumnType.Long)]
        public int qty { get; set; }

        [Column("WoCode", ColumnType.NVarChar, 191)]
        public string WoCode { get; set; }

        /// <summary>
        /// True for any non-null instance, so a lookup result can be tested with `if (pallet)`.
        /// </summary>
        public static implicit operator bool(PalletSerial record) => record != null;
    }

}
