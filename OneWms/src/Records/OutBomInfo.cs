/*
 * Describes one BOM part for a work order: part number and description, part type, primary flag
 * and part, loss ratio, serial requirement, stock and out quantities, unit, process and product.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OutBomInfo
    {
        /// <summary>
        /// batchs and batchs2 are untyped object lists, so callers must know the element shape.
        /// </summary>
        public List<object> batchs { get; set; }

        public List<object> batchs2 { get; set; }

        public string bom_id { get; set; }

        public string bom_part_desc { get; set; }

        public string bom_part_nbr { get; set; }

        public string is_primary { get; set; }

        public string lost_ratio { get; set; }

        public string orig_batch_nbr { get; set; }

        /// <summary>
        /// outqty and stockqty are doubles, while lost_ratio and serial_requirement are strings.
        /// </summary>
        public double outqty { get; set; }

        public string part_type { get; set; }

        public string part_type_desc { get; set; }

        public string primary_part { get; set; }

        public string process_code { get; set; }

        public string product_code { get; set; }

        public string real_nbr { get; set; }

        public string serial_requirement { get; set; }

        public double stockqty { get; set; }

        public string uom { get; set; }

        public string workorder { get; set; }
    }
}
