/*
 * Maps mbom rows in mes_factory: for a work order, product and process, each material with its
 * type, parent, required quantity, loss and unit. CalcMD5 condenses the content into one digest so
 * two records can be compared in a single step. With withKey set, the digest is also tied to Key
 * and Profile.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>制造物料清单：工单在各工序使用的物料、主料、用量和损耗。</summary>
    [Serializable]
    [Table("mbom", "mes_factory")]
    public class MBom : FactoryRecord
    {

        [Column("prd_code", ColumnType.NVarChar, 191)]
        public string prd_code { get; set; }

        [Column("wo_code", ColumnType.NVarChar, 191)]
        public string wo_code { get; set; }

        [Column("proc_code", ColumnType.NVarChar, 191)]
        public string proc_code { get; set; }

        [Column("proc_desc", ColumnType.NVarChar, 191)]
        public string proc_desc { get; set; }

        [Column("type_code", ColumnType.NVarChar, 191)]
        public string type_code { get; set; }

        [Column("type_desc", ColumnType.NVarChar, 191)]
        public string type_desc { get; set; }

        [Column("mat_primary", ColumnType.Long)]
        public long mat_primary { get; set; }

        [Column("mat_code", ColumnType.NVarChar, 191)]
        public string mat_code { get; set; }

        [Column("mat_parent", ColumnType.NVarChar, 191)]
        public string mat_parent { get; set; }

        [Column("mat_require", ColumnType.NVarChar, 191)]
        public double mat_require { get; set; }

        [Column("mat_loss", ColumnType.NVarChar, 191)]
        public double mat_loss { get; set; }

        [Column("mat_desc", ColumnType.NVarChar, 191)]
        public string mat_desc { get; set; }

        [Column("mat_unit", ColumnType.NVarChar, 191)]
        public string mat_unit { get; set; }

        /// <summary>计算内容的 MD5，用于比较两条记录是否相同；不含创建和更新时间。</summary>
        /// <param name="withKey">是否包含主键和厂区。</param>
        public string CalcMD5(bool withKey)
        {
            // This order fixes the digest. Reordering or adding a field changes every result, so
            // digests computed earlier stop matching.
            var values = new object[] { prd_code, wo_code, proc_code, proc_desc, type_code, type_desc, mat_primary, mat_code, mat_parent, mat_require, mat_loss, mat_desc, mat_unit };
            // Nulls join as empty text; for example, prd_code "A" and wo_code null give text that
            // starts "A||". The doubles are formatted with the current culture.
            var text = string.Join("|", values);
            // Without the key, the same content in two factories gives equal digests.
            if (withKey) text = Key + "|" + Profile + "|" + text;
            return OneExtensions.MD5(text);
        }

    }

}
