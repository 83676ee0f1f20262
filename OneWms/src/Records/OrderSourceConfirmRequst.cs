/*
 * Carries an order-source out confirmation: the order and detail keys, stock and location by id
 * and name, the user, department, area code and confirm time.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OrderSourceConfirmRequst
    {
        public string AreaCode { get; set; }

        /// <summary>
        /// ConfirmOutTime is held as text, not as a date.
        /// </summary>
        public string ConfirmOutTime { get; set; }

        public string Department { get; set; }

        public string DetailKey { get; set; }

        public string LocatioName { get; set; }

        public string LocationId { get; set; }

        public string OrdId { get; set; }

        public string StockId { get; set; }

        public string StockName { get; set; }

        public string UseId { get; set; }

        public string UseName { get; set; }
    }
}
