/*
 * Maps each final-grade rule onto option_final_grade in mes_group. The class is marked
 * Serializable and stores every field as NVarChar(191).
 */
using Apewer.Source;
using System;

namespace One.MesGroup.Option
{

    /// <summary>最终等级的匹配关系：客户、外观等级与 EL 等级对应的最终等级。</summary>
    [Serializable]
    [Table("option_final_grade", "mes_group")]
    public class OptionFinalGrade : RecordBase
    {
        [Column("customer_code", ColumnType.NVarChar, 191)]
        public string CustomerCode { get; set; }

        [Column("exterior_grade", ColumnType.NVarChar, 191)]
        public string ExteriorGrade { get; set; }

        [Column("el_grade", ColumnType.NVarChar, 191)]
        public string ELGrade { get; set; }

        /// <summary>
        /// FinalGrade and FinalGradeCode keep the resulting grade's text and its code side by side.
        /// </summary>
        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        [Column("final_grade_code", ColumnType.NVarChar, 191)]
        public string FinalGradeCode { get; set; }
    }

}
