/*
 * Plain shape with no attributes or RmRecord base, used for listing bills with display names such
 * as receive_dept_name beside the org text. Here bill_type and status are ints.
 * ROtherStockinListReturn inherits every member, so adding a property here adds it there too.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROtherStockinList
    {
        public string supplier_key { get; set; }

        public string supplier_name { get; set; }

        public string _key { get; set; }

        public string bill_no { get; set; }

        public int bill_type { get; set; }

        public string bill_type_desc { get; set; }

        public string receive_org { get; set; }

        public string purchase_org { get; set; }

        public string receive_dept_name { get; set; }

        public string purchase_dept_name { get; set; }

        public string business_type_desc { get; set; }

        public string bill_date { get; set; }

        public int status { get; set; }

        public string operator_code { get; set; }

        public string NccReturnNO { get; set; }

        public string operator_name { get; set; }
    }
}
