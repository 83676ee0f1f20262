/*
 * Holds one work order BOM line as PolyAccessor.GetWoEBom fills it from config_bom_mfg, plus
 * bom_part_desc from the part master. Every value is a string, including is_primary and
 * lost_ratio.
 */
using System;

namespace One.Wms
{
    /// <summary>工单 BOM 的物料行（MES config_bom_mfg），单位取自原材料物料。</summary>
    public class BomInfo
    {
        public string workorder { get; set; }

        public string product_code { get; set; }

        public string bom_id { get; set; }

        public string bom_part_nbr { get; set; }

        public string bom_part_desc { get; set; }

        public string is_primary { get; set; }

        public string primary_part { get; set; }

        public string process_code { get; set; }

        public string serial_requirement { get; set; }

        public string uom { get; set; }

        public string part_type { get; set; }

        public string part_type_desc { get; set; }

        public string lost_ratio { get; set; }

        public string real_nbr { get; set; }

        public string orig_batch_nbr { get; set; }

        /// <summary>
        /// GetWoEBom's query adds only bom_part_desc beyond config_bom_mfg's own columns. These
        /// unit fields and vchangerate must come from there or be set afterwards.
        /// </summary>
        public string cunitid { get; set; }

        public string castunitid { get; set; }

        public string vchangerate { get; set; }
    }
}
