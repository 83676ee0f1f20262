/*
 * Declares a record for the outsourceelandivdate table that holds a serial number and security
 * code, several grades, EL and IV paths with their upload operator, stamp and time, and a set of
 * measurement values. Every column is an NVarChar 191 string.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("outsourceelandivdate", "mes_group")]
    public class OutsourceELAndIVDate : RecordBase
    {
        [Column("current_grade", ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column("eff", ColumnType.NVarChar, 191)]
        public string eff { get; set; }

        [Column("el_grade", ColumnType.NVarChar, 191)]
        public string el_grade { get; set; }

        [Column("el_path", ColumnType.NVarChar, 191)]
        public string el_path { get; set; }

        [Column("el_upload_operator", ColumnType.NVarChar, 191)]
        public string el_upload_operator { get; set; }

        /// <summary>
        /// The upload stamp is text, not a long, so ordering by it sorts characters; "99" sorts
        /// after "100", and text order matches numeric order only when every stamp has the same
        /// number of digits.
        /// </summary>
        [Column("el_upload_stamp", ColumnType.NVarChar, 191)]
        public string el_upload_stamp { get; set; }

        [Column("el_upload_time", ColumnType.NVarChar, 191)]
        public string el_upload_time { get; set; }

        [Column("exterior_grade", ColumnType.NVarChar, 191)]
        public string exterior_grade { get; set; }

        [Column("ff", ColumnType.NVarChar, 191)]
        public string ff { get; set; }

        /// <summary>
        /// final_grade is its own column and is not computed here from the EL, exterior, power or
        /// current grades.
        /// </summary>
        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column("ipm", ColumnType.NVarChar, 191)]
        public string ipm { get; set; }

        [Column("isc", ColumnType.NVarChar, 191)]
        public string isc { get; set; }

        [Column("iv_path", ColumnType.NVarChar, 191)]
        public string iv_path { get; set; }

        [Column("iv_upload_operator", ColumnType.NVarChar, 191)]
        public string iv_upload_operator { get; set; }

        [Column("iv_upload_stamp", ColumnType.NVarChar, 191)]
        public string iv_upload_stamp { get; set; }

        [Column("iv_upload_time", ColumnType.NVarChar, 191)]
        public string iv_upload_time { get; set; }

        /// <summary>
        /// This column and isc, voc, ipm, vpm, ff and eff are stored as strings, so numeric sorting
        /// or thresholds need a parse first; compared as text, "10.2" comes before "9.5".
        /// </summary>
        [Column("pmax", ColumnType.NVarChar, 191)]
        public string pmax { get; set; }

        [Column("power_grade", ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column("profile", ColumnType.NVarChar, 191)]
        public string profile { get; set; }

        [Column("security_code", ColumnType.NVarChar, 191)]
        public string security_code { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column("voc", ColumnType.NVarChar, 191)]
        public string voc { get; set; }

        [Column("vpm", ColumnType.NVarChar, 191)]
        public string vpm { get; set; }

        public static implicit operator bool(OutsourceELAndIVDate record) => record != null;
    }

}
