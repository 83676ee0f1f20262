/*
 * Entity for table OrderDataDetail with AllProperties set on the Table attribute. It carries the
 * same order-detail fields as the mes_group record, plus a creation time and a unique number.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesMain
{
    [Table("OrderDataDetail", AllProperties = true)]
    public class OrderDataDetail
    {
        /// <summary>
        /// Marked as an incremental primary key.
        /// </summary>
        [PrimaryKey, Incremental]
        public int Id { get; set; }


        /// <summary>
        /// 生产订单号
        /// </summary>
        public string SaleOrder { get; set; }


        public string OnlyNumber { get;set; }

        /// <summary>
        /// 订单需求号
        /// </summary>
        public string pro_req_num { get; set; }


        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 销售区域
        /// </summary>
        public string sales_area { get; set; }

        /// <summary>
        /// 需求数量
        /// </summary>
        public long product_num { get; set; }

    }
}
