/*
 * Plain shape with no Table or Column attributes and no RmRecord base. It carries stock-out bill
 * values, with display names such as area_name, department_name and line_area_name next to their
 * codes.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROStockOutRes
    {
        public string area { get; set; }

        public string area_name { get; set; }

        public string department_code { get; set; }

        public string department_name { get; set; }

        public string pick_user { get; set; }

        public string pick_user_nick { get; set; }

        public string _key { get; set; }

        public string bill_no { get; set; }

        public int bill_type { get; set; }

        public string bill_type_desc { get; set; }

        public string business_type_desc { get; set; }

        public string bill_date { get; set; }

        public string line_area { get; set; }

        public string work_order { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// bill_type and status are ints here, but ROtherStockOut holds status as text, so filling
        /// this shape from that record needs a parse.
        /// </summary>
        public int status { get; set; }

        public string NccReturnNO { get; set; }

        /// <summary>
        /// _created is a long, whereas ROtherStockOutEntry stores a column of the same name as
        /// text.
        /// </summary>
        public long _created { get; set; }

        public string line_area_name { get; set; }
    }
}
