/*
 * Serializable carrier of an order sent to a factory. Every header value, including quantities and
 * dates, is a string.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    /// <summary>下发给厂区 MES 的销售订单（biz_sale_order）及其明细。</summary>
    [Serializable]
    public class BizDistOrder
    {
        public string _key { get; set; }
        public string sale_nbr { get; set; }
        public string sale_num { get; set; }
        public string product_num { get; set; }
        public string product_endtime { get; set; }
        public string product_code { get; set; }
        public string nominal_power { get; set; }
        public string power_range { get; set; }
        public string publisher_name { get; set; }
        public string customer { get; set; }
        public string product_factory { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is non-null unless a caller assigns null.
        /// </summary>
        public List<SaleOrderDetail> sale_order_detail { get; set; } = new List<SaleOrderDetail>();
    }

}
