/*
 * Declares a material record for the biz_material table. Every column is an NVarChar 191 string,
 * so flags such as IsNeedCheck and IsBatchManage and values such as validTime are stored as text
 * and compared as strings unless callers parse them. Column names match property names exactly,
 * including their mixed capitalisation.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("biz_material", "mes_group")]
    public class BizMaterial : RecordBase
    {
        [Column("Castunitid", ColumnType.NVarChar, 191)]
        public string Castunitid { get; set; }

        [Column("Code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("Cunitid", ColumnType.NVarChar, 191)]
        public string Cunitid { get; set; }

        [Column("Describe", ColumnType.NVarChar, 191)]
        public string Describe { get; set; }

        [Column("IsNeedCheck", ColumnType.NVarChar, 191)]
        public string IsNeedCheck { get; set; }

        [Column("IsNeedCheck2", ColumnType.NVarChar, 191)]
        public string IsNeedCheck2 { get; set; }

        [Column("Module", ColumnType.NVarChar, 191)]
        public string Module { get; set; }

        [Column("NccPk", ColumnType.NVarChar, 191)]
        public string NccPk { get; set; }

        /// <summary>
        /// timeType and timeTypeConvert are separate columns, so a change to one does not update
        /// the other.
        /// </summary>
        [Column("timeType", ColumnType.NVarChar, 191)]
        public string timeType { get; set; }

        [Column("timeTypeConvert", ColumnType.NVarChar, 191)]
        public string timeTypeConvert { get; set; }

        /// <summary>
        /// TypeMes, TypeNcc and TypeErp are three independent text columns, and nothing in this
        /// class keeps them consistent with one another.
        /// </summary>
        [Column("TypeMes", ColumnType.NVarChar, 191)]
        public string TypeMes { get; set; }

        [Column("TypeNcc", ColumnType.NVarChar, 191)]
        public string TypeNcc { get; set; }

        /// <summary>
        /// Stored as a string, so any time arithmetic must first parse it into a number or a date.
        /// </summary>
        [Column("validTime", ColumnType.NVarChar, 191)]
        public string validTime { get; set; }

        [Column("Vchangerate", ColumnType.NVarChar, 191)]
        public string Vchangerate { get; set; }

        [Column("Version", ColumnType.NVarChar, 191)]
        public string Version { get; set; }

        [Column("TypeErp", ColumnType.NVarChar, 191)]
        public string TypeErp { get; set; }

        [Column("CellGrade", ColumnType.NVarChar, 191)]
        public string CellGrade { get; set; }

        [Column("CellColor", ColumnType.NVarChar, 191)]
        public string CellColor { get; set; }

        [Column("CellEff", ColumnType.NVarChar, 191)]
        public string CellEff { get; set; }

        [Column("CellUop", ColumnType.NVarChar, 191)]
        public string CellUop { get; set; }

        [Column("CurrentGrade", ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        /// <summary>
        /// A text flag, so any check against it is a string comparison and its values are whatever
        /// the writers store.
        /// </summary>
        [Column("IsBatchManage", ColumnType.NVarChar, 191)]
        public string IsBatchManage { get; set; }

        public static implicit operator bool(BizMaterial record) => record != null;
    }

}
