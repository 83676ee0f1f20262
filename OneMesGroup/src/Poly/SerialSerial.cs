/*
 * Maps rows of serialserial (mes_group) onto a record. It holds SerialNbr with its PalletNbr,
 * OrdCode, PrdCode, WoCode and Profile, plus the text columns SerialColor, SerialCurrent,
 * SerialEl, SerialFinal, SerialPackLucid and SerialPower. Every column is text up to 191
 * characters.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("serialserial", "mes_group")]
    public class SerialSerial : RecordBase
    {
        [Column("OrdCode", ColumnType.NVarChar, 191)]
        public string OrdCode { get; set; }

        /// <summary>
        /// PalletNbr, PrdCode, WoCode and Profile use the same column names as in PalletSerial, so
        /// rows of the two tables can be matched on these values.
        /// </summary>
        [Column("PalletNbr", ColumnType.NVarChar, 191)]
        public string PalletNbr { get; set; }

        [Column("PrdCode", ColumnType.NVarChar, 191)]
        public string PrdCode { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("SerialColor", ColumnType.NVarChar, 191)]
        public string SerialColor { get; set; }

        [Column("SerialCurrent", ColumnType.NVarChar, 191)]
        public string SerialCurrent { get; set; }

        [Column("SerialEl", ColumnType.NVarChar, 191)]
        public string SerialEl { get; set; }

        [Column("SerialFinal", ColumnType.NVarChar, 191)]
        public string SerialFinal { get; set; }

        [Column("SerialNbr", ColumnType.NVarChar, 191)]
        public string SerialNbr { get; set; }

        [Column("SerialPackLucid", ColumnType.NVarChar, 191)]
        public string SerialPackLucid { get; set; }

        /// <summary>
        /// SerialPower is text, unlike the numeric quantities elsewhere, so numeric filtering on it
        /// needs conversion.
        /// </summary>
        [Column("SerialPower", ColumnType.NVarChar, 191)]
        public string SerialPower { get; set; }

        [Column("WoCode", ColumnType.NVarChar, 191)]
        public string WoCode { get; set; }

        /// <summary>
        /// Lets `if (serial)` replace an explicit null comparison after a lookup.
        /// </summary>
        public static implicit operator bool(SerialSerial record) => record != null;
    }

}
