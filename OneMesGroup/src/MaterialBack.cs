/*
 * Plain carrier of a work order with its creation date, user name and ErpSalesmanKey. The date
 * stays a string.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    public class MaterialBack
    {
        public string createDate { get; set; }

        public string ErpSalesmanKey { get; set; }

        public string username { get; set; }

        public string workOrder { get; set; }
    }

}
